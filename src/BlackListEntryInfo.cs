using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for struct BlackListEntryInfo.
	/// </summary>
	public struct BlackListEntryInfo    
	{
		// global blacklist, private, blacklist kept in anitspam.reg
		public bool	m_bTCPFirstOrReject;
		/// <summary>
		/// Layout must match the native structure: three 256-character inline strings after the
		/// flags.
		/// </summary>
		public bool	m_bIsMaster;
		public bool	m_bIsEnabled;
		public uint	m_lType;	// IP, not supported

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string				m_strName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string				m_strDomainName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string				m_strCheckZone;
	}

}
