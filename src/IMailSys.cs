using System;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// IMail Sys Class.
	/// </summary>
	public class IMailSys : MarshalByRefObject
	{
		/// <summary>
		/// Reads every setting on construction, so each instance is a snapshot taken at creation.
		/// </summary>
		public IMailSys()
		{
			Load();
		}
	
		/// <summary>
		/// IMail Top Directory.
		/// </summary>
		public string TopDir
		{
			set{ strTopDir = value; }
			get{ return strTopDir; }
		}

		/// <summary>
		/// Default host.
		/// </summary>
		public string DefaultHost
		{
			set{ strDefHost = value; }
			get{ return strDefHost; }
		}

		/// <summary>
		/// Activation key.
		/// </summary>
		public string ActivationKey
		{
			set{ strActKey = value; }
			get{ return strActKey; }
		}

		/// <summary>
		/// AV Installed or not.
		/// </summary>
		public bool AVInstalled
		{
			set{ bAVInstalled = value; }
			get{ return bAVInstalled; }
		}

		/// <summary>
		/// Whether to block rule headers.
		/// </summary>
		public bool BlockRuleHeaders
		{
			set{ bBlockRuleHeaders = value; }
			get{ return bBlockRuleHeaders; }
		}

		/// <summary>
		/// Gateway host.
		/// </summary>
		public string GatewayHost
		{
			set{ strGateHost = value; }
			get{ return strGateHost; }
		}

		/// <summary>
		/// Host name.
		/// </summary>
		public string HostName
		{
			set{ strHostName = value; }
			get{ return strHostName; }
		}

		/// <summary>
		/// Install Date.
		/// </summary>
		public string InstallDate
		{
			set{ strInstallDate = value; }
			get{ return strInstallDate; }
		}

		/// <summary>
		/// IMail is activated or not.
		/// </summary>
		public bool IsActivated
		{
			set{ bIsActivated = value; }
			get{ return bIsActivated; }
		}

		/// <summary>
		/// IMail is multiconnect version or not.
		/// </summary>
		public bool IsMultiConnect
		{
			set{ bIsMultiConnect = value; }
			get{ return bIsMultiConnect; }
		}
	
		/// <summary>
		/// Application name.
		/// </summary>
		public string LogAppName
		{
			set{ strLogApp = value; }
			get{ return strLogApp; }
		}
	
		/// <summary>
		/// Log directory.
		/// </summary>
		public string LogDir
		{
			set{ strLogDir = value; }
			get{ return strLogDir; }
		}
	
		/// <summary>
		/// Log file prefix.
		/// </summary>
		public string LogFilePrefix
		{
			set{ strLogPrefix = value; }
			get{ return strLogPrefix; }
		}
	
		/// <summary>
		/// Log host.
		/// </summary>
		public string LogHost
		{
			set{ strLogHost = value; }
			get{ return strLogHost; }
		}
	
		/// <summary>
		/// Maximum database connections.
		/// </summary>
		public int MaxDBConnections
		{
			set{ nMaxDBConnect = value; }
			get{ return nMaxDBConnect; }
		}
	
		/// <summary>
		/// Name server.
		/// </summary>
		public string NameServer
		{
			set{ strNameServer = value; }
			get{ return strNameServer; }
		}

		/// <summary>
		/// Product.
		/// </summary>
		public string Product
		{
			set{ strProduct = value; }
			get{ return strProduct; }
		}
	
		/// <summary>
		/// Sendname.
		/// </summary>
		public string SendName
		{
			set{ strSendName = value; }
			get{ return strSendName; }
		}
	
		/// <summary>
		/// Serial number.
		/// </summary>
		public string SerialNumber
		{
			set{ strSerialNum = value; }
			get{ return strSerialNum; }
		}
	
		/// <summary>
		/// Whether to skip checks when relay.
		/// </summary>
		public bool SkipAntispamOnRelay
		{
			set{ bSkipASOnRelay = value; }
			get{ return bSkipASOnRelay; }
		}
	
		/// <summary>
		/// Spool directory.
		/// </summary>
		public string SpoolDir
		{
			set{ strSpoolDir = value; }
			get{ return strSpoolDir; }
		}
	
		/// <summary>
		/// Trial days.
		/// </summary>
		public int TrialDays
		{
			set{ nTrialDays = value; }
			get{ return nTrialDays; }
		}

		/// <summary>
		/// User count.
		/// </summary>
		public int UserCount
		{
			set{ nUserCount = value; }
			get{ return nUserCount; }
		}

		/// <summary>
		/// Users directory.
		/// </summary>
		public string UsersDir
		{
			set{ strUsersDir = value; }
			get{ return strUsersDir; }
		}
	
		/// <summary>
		/// Version.
		/// </summary>
		public string Version
		{
			set{ strVersion = value; }
			get{ return strVersion; }
		}
	
		/// <summary>
		/// Web directory.
		/// </summary>
		public string WebDir
		{
			set{ strWebDir = value; }
			get{ return strWebDir; }
		}
	
		/// <summary>
		/// Require CRAM-MD5 authentication.
		/// </summary>
		public bool RequireCramMD5
		{
			set{ bRequireCramMD5 = value; }
			get{ return bRequireCramMD5; }
		}
	
		/// <summary>
		/// Load the IMail System Settings.
		/// </summary>
		private void Load()
		{
			// Copies every value into fields. Later changes made elsewhere are not seen until
			// ReLoad.
			strTopDir = IMailSystem.TopDir;
			strDefHost = IMailSystem.DefaultHost;
			strActKey = IMailSystem.ActivationKey;
			bAVInstalled = IMailSystem.AVInstalled;
			bBlockRuleHeaders = IMailSystem.BlockRuleHeaders;
			strGateHost = IMailSystem.GatewayHost;
			strHostName = IMailSystem.HostName;
			strInstallDate = IMailSystem.InstallDate;
			bIsActivated = IMailSystem.IsActivated;
			bIsMultiConnect = IMailSystem.IsMultiConnect;
			strLogApp = IMailSystem.LogAppName;
			strLogDir = IMailSystem.LogDir;
			strLogPrefix = IMailSystem.LogFilePrefix;
			strLogHost = IMailSystem.LogHost;
			nMaxDBConnect = IMailSystem.MaxDBConnections;
			strNameServer = IMailSystem.NameServer;
			strProduct = IMailSystem.Product;
			strSendName = IMailSystem.SendName;
			strSerialNum = IMailSystem.SerialNumber;
			bSkipASOnRelay = IMailSystem.SkipAntispamOnRelay;
			strSpoolDir = IMailSystem.SpoolDir;
			nTrialDays = IMailSystem.TrialDays;
			nUserCount = IMailSystem.UserCount;
			strUsersDir = IMailSystem.UsersDir;
			strVersion = IMailSystem.Version;
			strWebDir = IMailSystem.WebDir;
			bRequireCramMD5 = IMailSystem.RequireCramMD5;
		}
	
		/// <summary>
		/// Is called to load IMail System Settings again.
		/// </summary>
		public void ReLoad()
		{
			// Re-reads everything and discards any unsaved local changes.
			Load();
		}
	
		/// <summary>
		/// Save the IMail System Settings.
		/// </summary>
		public void Save()
		{
			// IsActivated, Product, TrialDays and UserCount are never written back. Setting those
			// properties changes only this instance's copy.
			IMailSystem.TopDir = strTopDir;
			IMailSystem.DefaultHost = strDefHost;
			IMailSystem.ActivationKey = strActKey;
			IMailSystem.AVInstalled = bAVInstalled;
			IMailSystem.BlockRuleHeaders = bBlockRuleHeaders;
			IMailSystem.GatewayHost = strGateHost;
			IMailSystem.HostName = strHostName;
			IMailSystem.InstallDate = strInstallDate;
			IMailSystem.IsMultiConnect = bIsMultiConnect;
			IMailSystem.LogAppName = strLogApp;
			IMailSystem.LogDir = strLogDir;
			IMailSystem.LogFilePrefix = strLogPrefix;
			IMailSystem.LogHost = strLogHost;
			IMailSystem.MaxDBConnections = nMaxDBConnect;
			IMailSystem.NameServer = strNameServer;
			IMailSystem.SendName = strSendName;
			IMailSystem.SerialNumber = strSerialNum;
			IMailSystem.SkipAntispamOnRelay = bSkipASOnRelay;
			IMailSystem.SpoolDir = strSpoolDir;
			IMailSystem.UsersDir = strUsersDir;
			IMailSystem.Version = strVersion;
			IMailSystem.WebDir = strWebDir;
			IMailSystem.RequireCramMD5 = bRequireCramMD5;
		}
	
	
		private string strTopDir;
		private string strDefHost;
		private string strActKey;
		private bool bAVInstalled;
		private bool bBlockRuleHeaders;
		private string strGateHost;
		private string strHostName;
		private string strInstallDate;
		private bool bIsActivated;
		private bool bIsMultiConnect;
		private string strLogApp;
		private string strLogDir;
		private string strLogPrefix;
		private string strLogHost;
		private int nMaxDBConnect;
		private string strNameServer;
		private string strProduct;
		private string strSendName;
		private string strSerialNum;
		private bool bSkipASOnRelay;
		private string strSpoolDir;
		private int nTrialDays;
		private int nUserCount;
		private string strUsersDir;
		private string strVersion;
		private string strWebDir;
		private bool bRequireCramMD5;
	}
}
