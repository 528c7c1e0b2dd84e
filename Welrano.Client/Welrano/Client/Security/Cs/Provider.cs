/*
 * Holds a provider name and version; Cipher records the static Microsoft name when it is given no
 * provider name.
 */
using System;

namespace Welrano.Client.Security.Cs
{
	public class Provider
	{
		public static readonly String Microsoft = "Microsoft";

		String m_name = null;
		String m_version = null;

		public Provider(String name, String ver)
		{
			m_name = name;
			m_version = ver;
		}
		
		public String getName()
		{
			return m_name;
		}

		public String getVersion()
		{
			return m_version;
		}
	}
}
