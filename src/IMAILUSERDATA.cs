using System;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for struct IMAILUSERDATA.
	/// </summary>
	/// 
	[StructLayout(LayoutKind.Sequential)]
	public struct IMAILUSERDATA
	{
		/// <summary>
		/// Sequential layout; the field order must stay as the native side expects.
		/// </summary>
		IntPtr	Context;
		IntPtr	Handle;
		bool	bComInitialized;
	}

}
