using System;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Base class for retriving Primary Domain Configurations.
	/// </summary>
	public class IMailPrimary : MarshalByRefObject
	{
		[DllImport("IMailsec.dll")] 
		extern private static bool LocateAliasedHost(StringBuilder sbBuf, StringBuilder sbHostName);
		protected string m_strPrimaryDomainName = string.Empty;
    
		/// <summary>
		/// Constructor with empty parameter.
		/// </summary>
		public IMailPrimary()
		{
		}

		/// <summary>
		/// Locates primary domain name to be used to identify domain registry class.
		/// </summary>
		public bool Init()
		{
			string strIMailGlobalKey = @"HKEY_LOCAL_MACHINE\Software\Priveren\IMail\Global";
			StringBuilder sbHostName;
			try
			{
				// A missing HostName gives an empty string, not null, because the default is "".
				sbHostName = new StringBuilder(Registry.GetValue(strIMailGlobalKey, "HostName", "").ToString());
			}
			catch (Exception x)
			{
				throw x;
			}

			// The buffer holds 256 characters for the native call to fill with the resolved name.
			StringBuilder sbTarget = new StringBuilder(256);
			// When the host is not an alias, the primary domain is the configured host name
			// itself.
			if (!LocateAliasedHost(sbTarget, sbHostName))
			{
				m_strPrimaryDomainName = sbHostName.ToString(); 
			}
			else
			{
				m_strPrimaryDomainName = sbTarget.ToString();
			}

			return true;
		}
	}
}
