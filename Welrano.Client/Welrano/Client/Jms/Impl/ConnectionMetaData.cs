/*
 * Answers JMS connection metadata queries with fixed values: JMS 1.1, provider version 6.1.0, and
 * two JMSX property names. Nothing is read from a live connection, so every call returns the same
 * result.
 */
using System;
using System.Collections;
using Welrano.Client.SonicSystem;
using Welrano.Jms;
using ConnectionMetaDataInterface = Welrano.Jms.ConnectionMetaData;

namespace Welrano.Client.Jms.Impl
{
	public class ConnectionMetaData : ConnectionMetaDataInterface
	{
		public virtual String getJMSVersion()
		{
			return "1.1";
		}
		
		public virtual int getJMSMajorVersion()
		{
			return 1;
		}
		
		public virtual int getJMSMinorVersion()
		{
			return 1;
		}
		
		public virtual String getJMSProviderName()
		{
			return "WelranoMQ";
		}
		
		public virtual String getProviderVersion()
		{
			// Concatenation runs left to right, so the int 6 joins "." as a string and the result
			// is "6.1.0". Keep these literals in step with the major and minor getters.
			return 6 + "." + 1 + "." + 0;
		}
		
		public virtual int getProviderMajorVersion()
		{
			return 6;
		}
		
		public virtual int getProviderMinorVersion()
		{
			return 1;
		}
		
		public virtual IEnumerator getJMSXPropertyNames()
		{
			ArrayList propertiesNames = new ArrayList(10);
			propertiesNames.Add("JMSXGroupID");
			propertiesNames.Add("JMSXGroupSeq");
			
			return propertiesNames.GetEnumerator();
		}
	}
}
