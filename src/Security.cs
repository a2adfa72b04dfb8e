/*
 * Checks a user's credentials for a domain by loading that domain's host record through DomainData
 * and passing it by reference to the native AuthorizedUser call in IMailsec.dll.
 */
using System;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for Security.
	/// </summary>
	public class Security : System.MarshalByRefObject
	{
		[DllImport("IMailsec.dll")]
		extern static uint
		AuthorizedUser(ref IMAILHOSTINFO    HostInfo, 
			string    UserID  , 
			string    Password,
			UInt32 FlagMask,
			string    unused1,
			string    unused2,
			IntPtr          unused3);

		public Security()
		{
		}

		public uint IsAuthorizedUser(string Domain, string UserID, string Password, UInt32 FlagMask)
		{
			DomainData data = new DomainData(Domain);

			if (true == data.IsDomainLoaded)
			{
				return AuthorizedUser(ref data.sHostInfo, UserID, Password, FlagMask, "", "", new IntPtr(0));
			}

			// Returns 0 when the domain data is not loaded, without calling the native code.
			return 0;
		}
	}
}
