/*
 * Edits the settings of the IMAP4D32 service, which are kept under its parameters registry key.
 * Load binds a ServiceController to the service, builds the key path and reads every value. The
 * properties only change fields, and Save writes them all back, so Load must run before Save to
 * set the path. The subscription and debug options share one flags word, each mapped to its own
 * bit.
 */
using System.ServiceProcess;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	public class IMAPService: ServiceBase
	{
		// flag values
		private const int FLAG_SUBPRIVATE = 0x00000001;
		private const int FLAG_SUBPUBLIC = 0x00000002;
		private const int FLAG_DEBUG = 0x00000010;

		// data
		private string strHelloMessage = "";

		// registry
		string rk;

		// privates
		bool bLoginDisabled;
		bool bEnableSSL;
		bool bEnableTLS;
		int nSSLPort;
		LOGTYPE nLogLevel;
		int nFlags;

		public enum LOGTYPE
		{
			None = 0,
			SysMMDD = 1,
			APP = 2,
			LogServer = 3
		}

		public bool LoginDisabled
		{
			get{ return bLoginDisabled; }
			set{ bLoginDisabled = value; }
		}

		public bool EnableSSL
		{
			get{ return bEnableSSL; }
			set{ bEnableSSL = value; }
		}

		public bool EnableTLS
		{
			get{ return bEnableTLS; }
			set{ bEnableTLS = value; }
		}

		public int SSLPort
		{
			get{ return nSSLPort; }
			set{ nSSLPort = value; }
		}

		public string HelloMessage
		{
			get{ return strHelloMessage; }
			set{ strHelloMessage = value; }
		}

		public LOGTYPE LogLevel
		{
			get{ return nLogLevel; }
			set{ nLogLevel = value; }
		}

		public bool ForcePublicSubscribe
		{
			get
			{
				if ((nFlags & FLAG_SUBPUBLIC) == FLAG_SUBPUBLIC)
					return true;

				return false;
			}
			set
			{
				// Example: nFlags 0x11 (private and debug) becomes 0x13 when ForcePublicSubscribe
				// is set true, and returns to 0x11 when it is set false again.
				if (value == true)
					nFlags |= FLAG_SUBPUBLIC; 
				else
					nFlags &= ~FLAG_SUBPUBLIC;
			}
		}

		public bool ForcePrivateSubscribe
		{
			get
			{
				if ((nFlags & FLAG_SUBPRIVATE) == FLAG_SUBPRIVATE)
					return true;

				return false;
			}
			set
			{
				if (value == true)
					nFlags |= FLAG_SUBPRIVATE;
				else
					nFlags &= ~FLAG_SUBPRIVATE;
			}
		}

		public bool Debug
		{
			get
			{
				return (nFlags & FLAG_DEBUG) == FLAG_DEBUG;
			}
			set
			{
				if (value == true)
					nFlags |= FLAG_DEBUG;
				else
					nFlags &= ~FLAG_DEBUG;
			}
		}

		protected override void Load()
		{
			myController = new ServiceController("IMAP4D32");

			// Registry.GetValue and SetValue need this path to begin with a hive name, so
			// strBaseRegKey must supply one; Save reuses the same path.
			rk = strBaseRegKey + @"IMAP4D32\parameters";

			try
			{
				// A REG_DWORD value is returned boxed as int; any other stored type makes the cast
				// throw, and the load fails.
				bEnableSSL = ((int)Registry.GetValue(rk, "EnableSSLListener", 0)) == 1;
				bEnableTLS = ((int)Registry.GetValue(rk, "EnableTLS", 0)) == 1;
				strHelloMessage = (string)Registry.GetValue(rk, "HelloMsg", "");
				// Defaults to port 993 when the value is absent.
				nSSLPort = (int)Registry.GetValue(rk, "SSLPort", 993);
				// The boxed int unboxes straight to the enum; a stored number outside 0 to 3 is
				// kept as an unnamed LOGTYPE value.
				nLogLevel = (LOGTYPE)Registry.GetValue(rk, "LogLevel", 0);
				nFlags = (int)Registry.GetValue(rk, "IMAP4Flags", 0);
				bLoginDisabled = ((int)Registry.GetValue(rk, "LoginDisabled", 0)) == 1;
			}
			catch
			{
				throw;
			}
		}

		public override void Save()
		{
			try
			{
				Registry.SetValue(rk, "EnableSSLListener", bEnableSSL ? 1 : 0, RegistryValueKind.DWord);
				Registry.SetValue(rk, "EnableTLS", bEnableTLS ? 1 : 0, RegistryValueKind.DWord);
				// No value kind is given, so the string is stored as REG_SZ, while the other
				// values are forced to DWORD.
				Registry.SetValue(rk, "HelloMsg", strHelloMessage);
				Registry.SetValue(rk, "SSLPort", nSSLPort, RegistryValueKind.DWord);
				Registry.SetValue(rk, "LogLevel", (int)nLogLevel, RegistryValueKind.DWord);
				Registry.SetValue(rk, "IMAP4Flags", nFlags, RegistryValueKind.DWord);
				Registry.SetValue(rk, "LoginDisabled", bLoginDisabled ? 1 : 0, RegistryValueKind.DWord);
			}
			catch
			{
				throw;
			}
		}

		protected override void SetServiceKey()
		{
			strServiceKey = strBaseRegKey + @"\IMAP4D32";
		}
	}
}
