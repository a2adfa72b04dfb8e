using System;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// One message's information, filled by the native GetMessageInfo.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MessageHelper
	{
		public UInt32	ulSize;
		public UInt32	ulDate;
		public UInt32	ulFlags;
		public UInt32	ulUIDL;
		public UInt32	ulIndex;
	}
}
