/*
 * Builds the extended message types, multipart and XML, as new objects: each is either empty,
 * wraps an existing mgram, or (for XML) is filled from a string via setText or from an XmlDocument
 * via setDocument before it is returned.
 */
using System;
using Welrano.Jms.Ext;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl.Ext
{
	public sealed class ExtMessageFactory : IXMessageFactory
	{
		public Welrano.Jms.Ext.MultipartMessage createMultipartMessage()
		{
			return new MultipartMessage();
		}

        public Welrano.Jms.Ext.MultipartMessage createMultipartMessage(IMgram mgram)
        {
            return new MultipartMessage(mgram);
        }

		/// <summary>
		/// Creates a XMLMessage object.
		/// </summary>
		/// <returns>The new XMLMessage object.</returns>
		public Welrano.Jms.Ext.XMLMessage createXMLMessage()
		{
			return new XMLMessage();
		}

		/// <summary>
		/// Creates an XML Message with a string
		/// </summary>
		/// <param name="str">XML String</param>
		/// <returns>XMLMessage</returns>
		public Welrano.Jms.Ext.XMLMessage createXMLMessage(string str)
		{
			XMLMessage msg = new XMLMessage();
			msg.setText(str);
			return msg;
		}
        public Welrano.Jms.Ext.XMLMessage createXMLMessage(System.Xml.XmlDocument aDocument)
		{
			XMLMessage msg = new XMLMessage();
			msg.setDocument(aDocument);
			return msg;
		}
        public Welrano.Jms.Ext.XMLMessage createXMLMessage(IMgram mgram)
        {
          // Each call writes this trace line to standard output before wrapping the mgram.
          System.Console.WriteLine("########## creating XMLMessage From Mgram");
          return new XMLMessage(mgram);
        }
	}
}
