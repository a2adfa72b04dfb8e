using System;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// A mailbox's statistics, filled by the native GetMailboxInfo.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MailboxHelper
	{
		public UInt32	ulSize;
		public UInt32	ulMessageCount;
		public UInt32	ulUnreadCount;
		public UInt32	ulDateCount;
		public UInt32	ulFirstUnread;
		public UInt32	ulLastUIDL;
		public UInt32	ulValidity;
		public UInt32	ulLastAccess;
		public UInt32	ulLastRead;
		public UInt32	ulFlags;
	}
}
