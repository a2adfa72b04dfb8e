/*
 * Wraps a native black-list collection handle from IMailAPI_Helper.dll and mirrors its entries in
 * a managed ArrayList of IMailDNSBlackList objects. Each constructor sets the domain and calls
 * Load, which creates the handle through Init when needed, points it at the domain with
 * blcInitDomain and walks the native entries with blcGetNextEntry to fill the list. Add and Remove
 * change both the managed list and the native collection, Save commits the native collection with
 * blcSave, and Term releases the handle, after which Add returns false and Save returns an error
 * code. An empty domain name puts the collection in master mode.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for IMailDNSBlackListCollection.
	/// </summary>
	public class IMailDNSBlackListCollection : MarshalByRefObject, IEnumerable
	{		
		/// <summary>
		/// True when the domain name is empty; set by Load and compared with each native entry's
		/// master flag in Remove.
		/// </summary>
		protected bool			m_bIsMaster;
		/// <summary>
		/// Native collection handle, where 0 means none; set by Init and reset to 0 by Term.
		/// </summary>
		protected UInt32		m_hBLC;			
		protected string		m_strDomainName;		
		/// <summary>
		/// Managed mirror of the listed entries, kept free of entries that are equal by Equals.
		/// </summary>
		protected ArrayList		m_al = new ArrayList();
		
		#region extern methods definitions
		
		// BLE functions
		[DllImport("IMailAPI_Helper.dll")]
		private static extern void bleToggleDeleted(UInt32 hBLE);
		
		// BLC functions
		[DllImport("IMailAPI_Helper.dll")]
		private static extern void blcInit(ref UInt32 hBLC);

		[DllImport("IMailAPI_Helper.dll")]
		private static extern void blcTerm(UInt32 hBLC);

		[DllImport("IMailAPI_Helper.dll")]
		private static extern void blcInitDomain(UInt32 hBLC, StringBuilder sbDomain);

		[DllImport("IMailAPI_Helper.dll")]
		private static extern bool blcGetNextEntry(UInt32 hBLC, ref UInt32 hBLE, ref BlackListEntryInfo bleInfo);

		[DllImport("IMailAPI_Helper.dll")]
		private static extern void blcSave(UInt32 hBLC);		
		
		[DllImport("IMailAPI_Helper.dll")]
		private static extern void blcAppend(UInt32 hBLC, UInt32 hBLE);

		#endregion		
		
		#region The Class interface methods
		public IMailDNSBlackListCollection() 
		{
			m_strDomainName = string.Empty;
			// Load returns 0 or throws by itself, so this check only matters if Load is changed to
			// report errors by code.
			int r = this.Load();
			if (r != 0)
			{
				throw new IMailAppException(r);
			}
		}
		
		public IMailDNSBlackListCollection(string strDomainName) 
		{
			m_strDomainName = strDomainName;
			int r = this.Load();
			if (r != 0)
			{
				throw new IMailAppException(r);
			}
		}

		public int Count
		{
			get
			{
				return m_al.Count;
			}
		}

		public bool Clear()
		{
			try
			{
				m_al.RemoveRange(0, m_al.Count);
			}
			catch(Exception oException)
			{
				throw oException;
			}

			return true;
		}

		public IMailDNSBlackList this[int pos]
		{
			get
			{
				// Valid positions run from 0 to Count - 1; on an empty list Count - 1 is -1, so
				// every position throws.
				if(pos < 0 || pos > m_al.Count - 1) throw new IndexOutOfRangeException();
				return (IMailDNSBlackList)m_al[pos];
			}
		}

		public bool Add(IMailDNSBlackList dnsBlackList)
		{
			if (m_hBLC == 0)
			{
				return false;
			}

			// _AddDNSBlackListEntry returns true whether or not an equal entry was already listed,
			// so blcAppend is reached on every call made while a handle exists.
			if (_AddDNSBlackListEntry(dnsBlackList))
			{
				blcAppend(m_hBLC, dnsBlackList.BlackListEntryHandle);
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool Remove(IMailDNSBlackList oDNSBlackList)
		{
			try
			{
				// ArrayList.Remove matches by Equals and does nothing when no entry matches.
				m_al.Remove(oDNSBlackList);
			}
			catch(Exception oException)
			{
				throw oException;
			}
			
			// Iterate thru the BLC
			UInt32 hBLEntry = 0;
			BlackListEntryInfo entryInfo = new BlackListEntryInfo();
			// Starting from handle 0 makes blcGetNextEntry begin at the first entry; the walk ends
			// when it returns false or yields handle 0.
			while (blcGetNextEntry(m_hBLC, ref hBLEntry, ref entryInfo))
			{
				if (hBLEntry == 0)
				{
					break;
				}

				// Entries with an empty check zone are skipped, and only entries at this
				// collection's level are matched, so a domain collection does not touch a master
				// entry with the same zone.
				if (entryInfo.m_strCheckZone.Length > 0 && entryInfo.m_bIsMaster == m_bIsMaster)
				{
					if (String.Compare(entryInfo.m_strCheckZone, oDNSBlackList.QueryDomain, true) == 0)
					{
						// this should mark the entry as deleted
						bleToggleDeleted(hBLEntry);
						// Stopping at the first match toggles at most one native entry per call;
						// Remove still returns true when nothing matched.
						break;
					}
				}
			}
			
			return true;
		}
		#endregion		

		#region extern method invocations
		/// <summary>
		/// Creates the native handle only once. A handle still 0 after blcInit is reported as
		/// InternalObjectErr instead of throwing.
		/// </summary>
		protected int Init()
		{
			if (m_hBLC == 0)
			{
				try
				{
					blcInit(ref m_hBLC);
				}
				catch(Exception oException)
				{
					throw oException;
				}
				if (m_hBLC == 0)
				{
					return ErrorCode.InternalObjectErr;
				}
			}
			return 0;
		}
		
		public int Term()
		{
            // Returning 0 without a handle makes repeated calls harmless.
            if (m_hBLC == 0)    return 0;

			try
			{
				blcTerm(m_hBLC);
			}
			catch(Exception oException)
			{
				throw oException;
			}
			// Clearing the handle lets a later Load create a new one through Init.
			m_hBLC = 0;
			return 0;
		}

        /// <summary>
        /// Replaces the managed list with the native entries, so calling it again, for example
        /// after a change of DomainName, lists each entry once.
        /// </summary>
        public int Load()
        {
            int r;

            if (m_hBLC == 0)
            {
                r = Init();
                if (r != 0)
                {
                    throw new IMailAppException(r);
                }
            }

            // For example, an empty DomainName lists every native entry, while a named domain
            // lists only entries that are not master and are enabled.
            m_bIsMaster = m_strDomainName.Length == 0;

            // We need to find the DNS servers this domain is currently configured to use
            StringBuilder sbDomainName = new StringBuilder(m_strDomainName);
            if (sbDomainName == null)
            {
                throw new InsufficientMemoryException();
            }
            blcInitDomain(m_hBLC, sbDomainName);
            m_al.Clear();

            // Iterate thru the BLC
            UInt32 hBLEntry = 0;
            BlackListEntryInfo entryInfo = new BlackListEntryInfo();
            while (blcGetNextEntry(m_hBLC, ref hBLEntry, ref entryInfo))
            {
                if (hBLEntry == 0)
                {
                    break;
                }

                if (m_bIsMaster || (entryInfo.m_bIsMaster == false && entryInfo.m_bIsEnabled == true))
                {
                    IMailDNSBlackList oDNSBlackList = new IMailDNSBlackList(hBLEntry);
                    if (oDNSBlackList != null)
                    {
                        // IsMaster is set after the values read here, so that their setters do
                        // not write them back to the native entry (a combined type mask would be
                        // written back as 0).
                        oDNSBlackList.Name = entryInfo.m_strName;
                        oDNSBlackList.Server = entryInfo.m_strDomainName;
                        oDNSBlackList.QueryDomain = entryInfo.m_strCheckZone;
                        // A numeric type matching none of the four constants is shown as
                        // "UNKNOWN".
                        switch (entryInfo.m_lType)
                        {
                            case IMailDNSBlackList.BL.DNS:
                                oDNSBlackList.Type = "DNS";
                                break;
                            case IMailDNSBlackList.BL.RHS:
                                oDNSBlackList.Type = "RHS";
                                break;
                            case IMailDNSBlackList.BL.HELO:
                                oDNSBlackList.Type = "HELO";
                                break;
                            case IMailDNSBlackList.BL.ADDR:
                                oDNSBlackList.Type = "ADDR";
                                break;
                            default:
                                oDNSBlackList.Type = "UNKNOWN";
                                break;
                        }
						
						// One native flag carries two meanings: it is read as TCPFirst on master
						// entries and as Reject on domain entries.
						bool bTCPFirstOrReject = entryInfo.m_bTCPFirstOrReject;
						oDNSBlackList.Enabled = entryInfo.m_bIsEnabled;
						oDNSBlackList.IsMaster = entryInfo.m_bIsMaster;
						
						if( entryInfo.m_bIsMaster )
							oDNSBlackList.TCPFirst = bTCPFirstOrReject;
						else
							oDNSBlackList.Reject = bTCPFirstOrReject;
						
                        // Entries equal by Equals to one already listed are dropped; the return
                        // value is always true and is ignored here.
                        _AddDNSBlackListEntry(oDNSBlackList);
                    }
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Returns BlackListCheckerErr without saving when there is no native handle, for example after Term.
        /// </summary>
        public int Save()
        {
            if (m_hBLC == 0)
            {
                return ErrorCode.BlackListCheckerErr;
            }
            
            blcSave(m_hBLC);
            
            return 0;
        }
        #endregion

		#region properties
		public string DomainName
		{
			set	{ m_strDomainName = value; }
		}
		#endregion
	
		#region implementation functions
		/// <summary>
		/// Checks for duplicates by a linear scan with Equals, so the cost grows with the list
		/// size, and it returns true whether it added the entry or found an equal one.
		/// </summary>
		private bool _AddDNSBlackListEntry(IMailDNSBlackList imailDNSBlackList)
		{
			bool bInList = false;

    		try
			{
				foreach(IMailDNSBlackList oDNSBlackList in m_al)
				{
					if (oDNSBlackList.Equals(imailDNSBlackList))
					{
						bInList = true;
						break;
					}
				}
				
				if (!bInList)
				{
					m_al.Add(imailDNSBlackList);
				}
			}
			catch(Exception oException)
			{
				throw oException;
			}

			return true;
		}

		#endregion	
	
		#region Overload IEnumerable methods		
		public System.Collections.IEnumerator GetEnumerator()
		{
			// Enumerates the managed list only; changing the collection while enumerating
			// invalidates the ArrayList enumerator.
			return m_al.GetEnumerator();
		}
		#endregion
	}
}
