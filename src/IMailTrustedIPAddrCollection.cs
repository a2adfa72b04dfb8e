using System;
namespace IMailAPI_NET
{
	/// <summary>
	/// IMail Trusted IP Adress Collection Class 
	/// </summary>
	public class IMailTrustedIPAddrCollection:IMailAntiSpamCollectionBase
	{
		/// <summary>
		/// Leaves the list empty; only the domain constructor reads entries from storage.
		/// </summary>
		public IMailTrustedIPAddrCollection():base("spamskip")
		{
		}

		/// <summary>
		/// Loads at once, so the collection holds the domain's saved entries when the constructor
		/// returns.
		/// </summary>
		public IMailTrustedIPAddrCollection(string strDomainName):base("spamskip", strDomainName)
		{
			Load();
		}

		/// <summary>
		/// Gets the IMailTrustedIPAddr at the specified position.
		/// </summary>
		public IMailTrustedIPAddr this[int pos]
		{
			get 
			{ 
				// Any position outside 0..Count-1 throws, so every index fails on an empty
				// collection.
				if (pos < 0 || pos > (m_al.Count -1))
					throw new IndexOutOfRangeException();
				return (IMailTrustedIPAddr)m_al[pos]; 
			}
		}

		
		/// <summary>
		/// Add a new set of trusted IP address.
		/// </summary>
		/// <param name="trustedIPAddrs">IMailTrustedIPAddr[]</param>
		/// <returns>True if successful</returns>
		public bool Add(IMailTrustedIPAddr[] trustedIPAddrs)
		{
			string strErrors = string.Empty;

			try
			{
				// _AddTrustedIPAddrEntry throws on an invalid address or mask. The loop therefore
				// stops at the first bad entry, and entries added before it stay in the list.
				foreach (IMailTrustedIPAddr trustedIPAddr in trustedIPAddrs)
				{
					if (_AddTrustedIPAddrEntry(trustedIPAddr) == false)
					{
						if (strErrors.Length > 0)
							strErrors += ", ";
						strErrors += trustedIPAddr.Address + " - " + trustedIPAddr.Mask;
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			if (strErrors.Length > 0)
				throw new ApplicationException(strErrors);

			return true;
		}
		

		/// <summary>
		/// Add a trusted IP address.
		/// </summary>
		/// <param name="trustedIPAddr">IMailTrustedIPAddr</param>
		/// <returns>True if successful</returns>
		public bool Add(IMailTrustedIPAddr trustedIPAddr)
		{
			return _AddTrustedIPAddrEntry(trustedIPAddr);
		}
		

		/// <summary>
		/// Remove a trusted IP address.
		/// </summary>
		/// <param name="trustedIPAddr">IMailTrustedIPAddr</param>
		/// <returns>True if successful</returns>
		public bool Remove(IMailTrustedIPAddr trustedIPAddr)
		{
			try
			{
				m_al.Remove(trustedIPAddr);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Load the trusted IP address.
		/// </summary>
		/// <param name="sr">System.IO.StreamReader</param>
		/// <returns>True if successful</returns>
		public override bool Load(ref System.IO.StreamReader sr)
		{
			string strLine = string.Empty;
			IMailTrustedIPAddr IPAddr = null;

			while (sr.EndOfStream == false)
			{
				strLine = sr.ReadLine().Trim();
				// Blank lines and lines starting with '#' are treated as comments and skipped.
				if (strLine.Length == 0 || strLine[0] == '#')
					continue;

				string []astrLine = strLine.Split(new Char[]{'\t'});
				if (astrLine == null || astrLine.Length != 2)
				{
					astrLine = strLine.Split(new Char[]{' '});
					if (astrLine == null || astrLine.Length != 2)
						continue;
				}

				try
				{
					IPAddr = new IMailTrustedIPAddr();
				}
				catch (Exception ex)
				{
					throw ex;
				}

				IPAddr.Address = astrLine[0];
				IPAddr.Mask = astrLine[1];

				// An invalid address or mask throws out of Load. A duplicate entry is dropped
				// without error.
				_AddTrustedIPAddrEntry(IPAddr);
			}
			
			return true;
		}

		/// <summary>
		/// Save the trusted IP addresses.
		/// </summary>
		/// <param name="sw">System.IO.StreamWriter</param>
		/// <returns>True if successful</returns>
		public override bool Save(ref System.IO.StreamWriter sw)
		{
			IMailTrustedIPAddr IPAddr = null;

			for (int i = 0; i < m_al.Count; i++)
			{
				IPAddr = (IMailTrustedIPAddr)m_al[i];
				// Entries that fail validation are not written, so the file holds only valid
				// tab-separated pairs.
				if (IPAddr == null || Utility.IsValidIPAddress(IPAddr.Address) == false || Utility.IsValidMask(IPAddr.Mask) == false)
					continue;

				sw.WriteLine("{0}\t{1}", IPAddr.Address, IPAddr.Mask);
			}
			return true;
		}

		/// <summary>
		/// Called on successful saving of the trusted IP addresses.
		/// </summary>
		/// <returns>True if successful</returns>
		public override bool OnSuccessfulSave()
		{
			return true;
		}


		/// <summary>
		/// Adds a trusted IP address to the collection.
		/// </summary>
		/// <param name="trustedIPAddr">IMailTrustedIPAddr</param>
		/// <returns>True if successful</returns>
		protected bool _AddTrustedIPAddrEntry(IMailTrustedIPAddr trustedIPAddr)
		{
			try
			{
				if (Utility.IsValidIPAddress(trustedIPAddr.Address) == false)
					throw new IMailAppException(ErrorCode.InvalidIPAddress);
				if (Utility.IsValidMask(trustedIPAddr.Mask) == false)
					throw new IMailAppException(ErrorCode.InvalidMask);

				// Duplicates are detected with Equals. A duplicate still returns true but is not
				// added.
				bool bExists = false; 
				foreach (IMailTrustedIPAddr ip in m_al)
				{
					if (ip.Equals(trustedIPAddr))
					{
						bExists = true;
						break;
					}
				}
				if (bExists == false)
					m_al.Add(trustedIPAddr);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}
	}
}
