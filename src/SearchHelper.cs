using System;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// A mailbox search, passed to the native SearchStart.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SearchHelper
	{
		public string	strMailbox;
		public string	strSearchPattern;
		public string	strResultsPath;
		public int		nMaxResponses;
		public int		nStartIndex;
	}
}
