/*
 * Carries the offending version byte, readable through getVersion; for version 27 the message
 * reads "Version Mismatch 27".
 */
using System;

namespace Welrano.Client.Mgram
{
	public class EMgramVersionMismatch : EMgramFormatError
	{
		internal byte m_version;
		
		public virtual byte getVersion()
		{
			return m_version;
		}
		
		public EMgramVersionMismatch(byte version) : base("Version Mismatch " + version)
		{
			m_version = version;
		}
	}
}
