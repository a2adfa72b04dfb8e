/*
 * Describes one mail user's record as a flat block for native calls. Sequential layout keeps the
 * fields in their declared order. Each string is marshaled inline as a fixed-size character array,
 * and the numeric and flag fields follow as 32-bit values. Adding, removing or reordering a field
 * therefore shifts every offset after it.
 */
using System;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for struct IMAILUSERENTRY.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IMAILUSERENTRY
	{
		/// <summary>
		/// With the default Ansi character set, ByValTStr reserves SizeConst bytes in place,
		/// including the terminating null. A 256-size field therefore keeps at most 255 characters,
		/// and longer strings are cut when marshaled.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szUserID;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szPassword;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szFullName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szReserve;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szUserDir;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szMailAddr;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string	szDefaultView;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string	szDefCalName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
		public string	szTimeZone;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
		public string	szAltWGSID;

		public UInt32	dwMaxMsgs;
		public UInt32	dwMaxSize;
		public UInt32	dwMsgCount;
		public UInt32	dwUIDL;
		public UInt32	nType;
		public Int32	nFlags;
		public UInt32	dwNumTries;
		public UInt32	dwAttemptTime;
		public UInt32	dwNumTimesSuspended;
		public UInt32	dwLastLogin;
		public UInt32	dwSuspendUserAccount;

		/* calendar and spelling options */
		public UInt32	dwICalEnable;
		public UInt32	dwSpellEnable;
		public UInt32	dwNoOfSuggestions;
		public UInt32	dwDepth;
		public UInt32	dwOptions;
		public UInt32	dwSpellChecking;
		public UInt32	dwPreviewSize;
		public UInt32	dwDisplayCompletedTasks;
		public UInt32	dwEntryGranularity;
		public UInt32	dwStartTime;
		public UInt32	dwEndTime;
		public UInt32	dwMaxEventsToDisplay;
		public UInt32	dwMaxTasksToDisplay;
		public UInt32	dwMaxNotesToDisplay;
		public UInt32	dwMaxDailyRecurCount;
		public UInt32	dwMaxWeeklyRecurCount;
		public UInt32	dwMaxMonthlyRecurCount;
		public UInt32	dwMaxYearlyRecurCount;
		public UInt32	dwHoursClock;
		public UInt32	dwMaxNoOfSearchResultsPerPage;
		public UInt32	dwMaxEventTitleLength;
		public UInt32	dwMaxTaskTitleLength;
		public UInt32	dwStartDay;
		public UInt32	dwNumNotify;
		public UInt32	dwLastNotify;
		/// <summary>
		/// A bool with no MarshalAs is marshaled as a four-byte Win32 BOOL, so it takes the same
		/// width as the UInt32 fields around it.
		/// </summary>
		public bool		bInitialized;
		public UInt32	dwEnableAltWGSID;
	}

}
