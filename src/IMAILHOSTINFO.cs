/*
 * Host settings record laid out field by field in declaration order so it can be passed by
 * reference to native IMailsec.dll functions, as Security does with AuthorizedUser. Strings are
 * inline fixed-size character buffers and numbers are 32-bit, so the field order, the types and
 * every SizeConst must match the native structure exactly; a single change shifts all later
 * fields.
 */
using System;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for struct IMAILHOSTINFO.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IMAILHOSTINFO
	{
		/// <summary>
		/// ByValTStr copies the string into a buffer of SizeConst characters that includes the
		/// terminator, so a longer value is cut short when marshalled.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szHostName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
		public string	szAliases;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
		public string	szIPAddr;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szTopDir;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string 	szUserDB;

		public UInt32	dwNotifyPercent;
		public UInt32	dwMaxOutboundSize;
		public UInt32	dwSubMailboxFlag;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szNotifyAddress;
		public UInt32	dwMaxSize;
		public UInt32	dwMaxMsgs;
		public UInt32	dwMaxSingleMsg;
		/// <summary>
		/// nFlags is the only signed field; it must stay 32-bit, because any other width would move
		/// every field after it.
		/// </summary>
		public Int32	nFlags;
		public UInt32	dwMaxUsers;
		public UInt32	dwCurUsers;

		/* for domain-class users */
		public UInt32	dwEx1;
		public UInt32	dwEx2;
		public UInt32	dwVirus;

		/* for LDAP database */
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
		public string	szLDAPBIND;
		public UInt32	dwEncode;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
		public string	szLDAPPASS;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=512)]
		public string	szLDAPBASE;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string	szLDAPFOLDER;

		/* for ADS database */
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string	szNTDomainName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string	szNTDomainController;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szADNamingContext;

		/// <summary>
		/// The rest of the struct is 32-bit values and one charset buffer; adding or removing
		/// fields here changes the total size the native side expects.
		/// </summary>
		public UInt32	dwPopFrequency;
		public UInt32	dwCalEnabled;

		/***********************************
		 * default settings for web if the user
		 * has not set their web options
		 ***********************************/
		public UInt32	dwDefaultWebComposeIn;
		public UInt32	dwDefaultWebShowPreview;
		public UInt32	dwDefaultWebComposeSytle;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string	szDefaultWebMessageCharset;
		public UInt32	dwDefaultWebIncludeOrigForward;
		public UInt32	dwDefaultWebIncludeAttachment;
		public UInt32	dwDefaultWebIncludeOriginalReply;
		public UInt32	dwDefaultWebSaveToSent;
		public UInt32	dwDefaultWebAddRecipsAsContacts;
		public UInt32	dwDefaultWebEnableAutoSuggest;
		public UInt32	dwDefaultWebEnableUsagebar;
		public UInt32	dwDefaultWebConfirmBeforeDelete;
		public UInt32	dwDefaultWebDeleteOption;

		/*****************************
		 * User settable web options
		 *****************************/
		public UInt32	dwWebUserSetForward;
		public UInt32	dwWebUserSetVacation;
		public UInt32	dwWebUserSetAutoResp;
		public UInt32	dwWebUserSetDeleteOptions;
	}

}
