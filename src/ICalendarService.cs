/*
 * Holds the web calendar service settings read from and written to iwebcal.ini under the "options"
 * section. Load binds the IWebCal service controller, opens the ini file and copies every value
 * into a private field, filling in fallbacks where a key is absent. The public properties simply
 * get and set those fields. Save writes every field back under the same keys, with booleans stored
 * as "1" or "0" so that a later Load reads them back unchanged.
 */
using System;
using System.ServiceProcess;

using Microsoft.Win32;

namespace IMailAPI_NET
{ 
	public class ICalendarService : ServiceBase
	{
		public ICalendarService() : base()
		{
		}

		/// <summary>
		/// Created only in Load and reused by Save, so Save needs Load to have run first.
		/// </summary>
		private IniFile ini;

		
		protected override void Load()
		{

			ini = new IniFile("iwebcal.ini");

			myController = new ServiceController("IWebCal");

			// The plain port falls back to 8484 and the SSL port to 8485 when the keys are absent.
			nPort               = ini.IniReadInt("options", "WEBCALENDARPORT", 8484);
			nSSLPort            = ini.IniReadInt("options", "WEBCALENDARSSLPORT", 8485);

			string strTemp      = ini.IniReadValue("options", "EnableSSL");
			// SSL is on unless the stored text is exactly "0"; a missing key or any other text
			// keeps it enabled.
			bEnableSSL          = true;   //Normal
			if((null != strTemp) && (0 == String.Compare(strTemp, "0")))
			{
				bEnableSSL = false;
			}

			strTemp            = ini.IniReadValue("options", "ForceSSL");
			// These flags are the reverse of EnableSSL: they are on only for the exact,
			// case-sensitive text "1", so "true" or " 1" read as off.
			bForceSSL   = false;   //Default value = false
			if((null != strTemp) && (0 == String.Compare(strTemp, "1")))
			{
				bForceSSL = true;
			}
				
			// No fallback is given, so the directory is whatever IniReadValue returns for a
			// missing key.
			sWebFileDirectory = ini.IniReadValue("options", "WEBDOCS");

			// Worker threads fall back to 64 and the pool check time to 10.
			iMaxWorkThreads = ini.IniReadInt("options", "MaxWorkThreads", 64);
			iThreadCheckTime = ini.IniReadInt("options", "PoolThreadCheckTime", 10);

			strTemp = ini.IniReadValue("options", "WebIgnoreSourceAddress");
			bIgnoreSourceAddress = false;
			if((null != strTemp) && (0 == String.Compare(strTemp, "1")))
			{
				bIgnoreSourceAddress = true;
			}


			strTemp = ini.IniReadValue("options", "EnableKeepAlive");
			bEnableKeepAlive = false;
			if((null != strTemp) && (0 == String.Compare(strTemp, "1")))
			{
				bEnableKeepAlive = true;
			}

			strTemp = ini.IniReadValue("options", "EnableThreadPooling");
			bEnablePooling = false;
			if((null != strTemp) && (0 == String.Compare(strTemp, "1")))
			{
				bEnablePooling = true;
			}

			strTemp = ini.IniReadValue("options", "PoolThreadExit");
			bThreadExit = false;
			if((null != strTemp) && (0 == String.Compare(strTemp, "1")))
			{
				bThreadExit = true;
			}


		}

		private uint nPort;
		public uint Port
		{
			get
			{
				return this.nPort;
			}
			set
			{
				this.nPort = value;
			}
		}

		private bool bEnableSSL;
		public bool EnableSSL
		{
			get
			{
				return bEnableSSL;
			}
			set
			{
				this.bEnableSSL = value;
			}
		}

		private bool bForceSSL;
		public bool ForceSSL
		{
			get
			{
				return this.bForceSSL;
			}
			set
			{
				this.bForceSSL = value;
			}
		}

		private uint nSSLPort;
		public uint SSLPort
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

		private string sWebFileDirectory;
		public string FileDirectory
		{
			get
			{
				return this.sWebFileDirectory;
			}
			set
			{
				this.sWebFileDirectory = value;
			}
		}

		private uint iMaxWorkThreads;
		public uint MaxWorkThreads
		{
			get
			{
				return this.iMaxWorkThreads;
			}
			set
			{
				this.iMaxWorkThreads = value;
			}
		}

		private bool bIgnoreSourceAddress;
		public bool IgnoreSourceAddress
		{
			get
			{
				return this.bIgnoreSourceAddress;
			}
			set
			{
				this.bIgnoreSourceAddress = value;
			}
		}

		
		private bool bEnableKeepAlive;
		public bool EnableKeepAlive
		{
			get
			{
				return bEnableKeepAlive;
			}
			set
			{
				this.bEnableKeepAlive = value;
			}
		}


		private bool bEnablePooling;
		public bool EnablePooling
		{
			get
			{
				return bEnablePooling;
			}
			set
			{
				this.bEnablePooling = value;
			}
		}

		
		private bool bThreadExit;
		public bool PoolThreadExit
		{
			get
			{
				return bThreadExit;
			}
			set
			{
				this.bThreadExit = value;
			}
		}

		
		private uint iThreadCheckTime;
		public uint PoolThreadCheckTime
		{
			get
			{
				return this.iThreadCheckTime;
			}
			set
			{
				this.iThreadCheckTime = value;
			}
		}


		/// <summary>
		/// Every key that Load reads is written back, including WEBDOCS as stored.
		/// </summary>
		public override void Save()
		{
			ini.IniWriteValue("options", "WEBCALENDARPORT", this.nPort.ToString());
			ini.IniWriteValue("options", "WEBCALENDARSSLPORT", this.nSSLPort.ToString());
			ini.IniWriteValue("options", "EnableSSL", (this.bEnableSSL) ? "1" : "0");
			ini.IniWriteValue("options", "ForceSSL", (this.bForceSSL) ? "1" : "0");
			ini.IniWriteValue("options", "WEBDOCS", this.sWebFileDirectory);
			ini.IniWriteValue("options", "MaxWorkThreads", (this.iMaxWorkThreads).ToString());
			ini.IniWriteValue("options", "PoolThreadCheckTime", (this.iThreadCheckTime).ToString());
			ini.IniWriteValue("options", "WebIgnoreSourceAddress", (this.bIgnoreSourceAddress) ? "1" : "0");
			ini.IniWriteValue("options", "EnableThreadPooling", (this.bEnablePooling) ? "1" : "0");
			ini.IniWriteValue("options", "PoolThreadExit", (this.bThreadExit) ? "1" : "0");
			ini.IniWriteValue("options", "EnableKeepAlive", (this.bEnableKeepAlive) ? "1" : "0");
		}

		protected override void SetServiceKey()
		{
			// The service key is the base registry key with "\IWebCal" appended.
			this.strServiceKey = this.strBaseRegKey + "\\IWebCal";
		}

	}
}
