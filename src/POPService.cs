/*
 * Holds the POP3D32 service settings kept in registry values under the service's parameters key,
 * plus its IP access file. Load reads each value with a fallback and opens pop3d32.acc under
 * IMailSystem.TopDir in the old access-file layout. The boolean properties either wrap whole
 * registry values or test single bits of the shared POP3Flags word. Save writes every value back
 * as a DWord, except HelloMsg, and saves the access file, or deletes it when it holds no entries.
 */
using System;
using System.ServiceProcess;

using Microsoft.Win32;

namespace IMailAPI_NET
{ 
	public class POPService : ServiceBase
	{
		public POPService(): base()
		{
			
		}

		protected override void Load()
		{
			
			myController = new ServiceController("POP3D32");

			// This path is stored in rk so that Save writes to the same key that Load read.
			rk = strBaseRegKey + "POP3D32\\parameters";

			try
			{
				// A flag is on only when the DWord equals 1; a missing value falls back to 0 and
				// reads as off.
				this.bEnableSSL = (int) Registry.GetValue(rk, "EnableSSLListener", 0) == 1;
				this.bEnableTLS = (int) Registry.GetValue(rk, "EnableTLS", 0) == 1;
				strHelloMessage = (string) Registry.GetValue(rk, "HelloMsg", "");
				nSSLPort = (int) Registry.GetValue(rk, "SSLPort", 995);
				// The stored integer is used directly as a LOGTYPE; 0 is None.
				nLogLevel = (LOGTYPE) Registry.GetValue(rk, "LogLevel", 0);
				nFlags = (int) Registry.GetValue(rk, "POP3Flags", 0);

				strControlAccessFile = IMailSystem.TopDir + "\\pop3d32.acc";
				// Loaded in the old layout; a missing file gives an empty list.
				ControlAccess = new IPAccessFile(strControlAccessFile, true);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		public enum LOGTYPE
		{
			None = 0,
			SysMMDD = 1,
			APP = 2,
			LogServer = 3
		}

		private string rk;

		private string strControlAccessFile;

		private IPAccessFile ControlAccess;
		
		public IPAccessFile ControlAccessClass
		{
			get
			{
				return this.ControlAccess;
			}
			set
			{
				this.ControlAccess = value;
			}
		}

		private bool bEnableSSL;

		public bool EnableSSL
		{
			get
			{
				return this.bEnableSSL;
			}
			set
			{
				this.bEnableSSL = value;
			}
		}

		
		private bool bEnableTLS;

		public bool EnableTLS
		{
			get
			{
				return this.bEnableTLS;
			}
			set
			{
				this.bEnableTLS = value;
			}
		}

		
		private int nSSLPort = 995;

		public int SSLPort
		{
			get
			{
				return this.nSSLPort;
			}
			set
			{
				this.nSSLPort = value;
			}
		}

		
		private string strHelloMessage = String.Empty;

		public string HelloMessage
		{
			get
			{
				return this.strHelloMessage;
			}
			set
			{
				this.strHelloMessage = value;
			}
		}

		private LOGTYPE nLogLevel;

		public LOGTYPE LogLevel
		{
			get
			{
				return this.nLogLevel;
			}
			set
			{
				this.nLogLevel = value;
			}
		}

		private int nFlags = 0;

		/// <summary>
		/// Each flag is one bit of nFlags. For example, 0x50 means DenyHack (0x40) and Debug (0x10)
		/// are on and the others are off.
		/// </summary>
		const int FLAG_ALLOW_XTND = 0x00000001;
		const int FLAG_ALLOW_PWD = 0x00000002;
		const int FLAG_DEBUG = 0x00000010;
		const int FLAG_AUTO_DENY_HACK = 0x00000040;
		const int FLAG_ALLOW_APOP = 0x00000080;

		public bool AllowAPOP
		{
			get
			{
				return ((this.nFlags & FLAG_ALLOW_APOP) == FLAG_ALLOW_APOP);
			}
			set
			{
				if(value)
				{
					// Setting ORs the bit in: 0x50 | 0x80 gives 0xD0.
					this.nFlags |= FLAG_ALLOW_APOP;
				}
				else
				{
					// Clearing ANDs with the complement: 0xD0 & ~0x80 gives 0x50 again, and the
					// other bits are kept.
					this.nFlags &= ~FLAG_ALLOW_APOP;
				}
			}
		}

		public bool DenyHack
		{
			get
			{
				return ((this.nFlags & FLAG_AUTO_DENY_HACK) == FLAG_AUTO_DENY_HACK);
			}
			set
			{
				if(value)
				{
					this.nFlags |= FLAG_AUTO_DENY_HACK;
				}
				else
				{
					this.nFlags &= ~FLAG_AUTO_DENY_HACK;
				}
			}
		}

		public bool Debug
		{
			get
			{
				return ((this.nFlags & FLAG_DEBUG) == FLAG_DEBUG);
			}
			set
			{
				if(value)
				{
					this.nFlags |= FLAG_DEBUG;
				}
				else
				{
					this.nFlags &= ~FLAG_DEBUG;
				}
			}
		}

		public bool AllowPWD
		{
			get
			{
				return ((this.nFlags & FLAG_ALLOW_PWD) == FLAG_ALLOW_PWD);
			}
			set
			{
				if(value)
				{
					this.nFlags |= FLAG_ALLOW_PWD;
				}
				else
				{
					this.nFlags &= ~FLAG_ALLOW_PWD;
				}
			}
		}

		public bool AllowXTND
		{
			get
			{
				return ((this.nFlags & FLAG_ALLOW_XTND) == FLAG_ALLOW_XTND);
			}
			set
			{
				if(value)
				{
					this.nFlags |= FLAG_ALLOW_XTND;
				}
				else
				{
					this.nFlags &= ~FLAG_ALLOW_XTND;
				}
			}
		}



		public override void Save()
		{
			try
			{
				Registry.SetValue(rk, "EnableSSLListener", (this.bEnableSSL) ? 1 : 0, RegistryValueKind.DWord);
				Registry.SetValue(rk, "EnableTLS", (this.bEnableTLS) ? 1 : 0, RegistryValueKind.DWord);
				Registry.SetValue(rk, "HelloMsg", this.strHelloMessage);
				Registry.SetValue(rk, "SSLPort", this.nSSLPort, RegistryValueKind.DWord);
				Registry.SetValue(rk, "LogLevel", (int) this.nLogLevel, RegistryValueKind.DWord);
				Registry.SetValue(rk, "POP3Flags", this.nFlags, RegistryValueKind.DWord);
				// An empty access list is stored as no file at all, not as a file with zero
				// records.
				if(this.ControlAccess.Count > 0)
				{
					this.ControlAccess.Save();
				}
				else
				{
					if(System.IO.File.Exists(this.strControlAccessFile))
					{
						System.IO.File.Delete(this.strControlAccessFile);
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		protected override void SetServiceKey()
		{
			// The service key is the base registry key with "\POP3D32" appended.
			this.strServiceKey = this.strBaseRegKey + "\\POP3D32";
		}
	}
}
