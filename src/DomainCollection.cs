/*
 * Mirrors the domain list kept by the native IMailsec.dll as an ArrayList of DomainData objects.
 * The constructor and Reload both go through GetDomainCollection. That method asks the native side
 * for the domain count, sizes a buffer from it, fetches all names as one '!'-separated string, and
 * splits it. Each name is then loaded with LoadHost, and only hosts that load are kept. Lookups by
 * name or position, removal and enumeration all work on that in-memory list, which goes back to
 * the native side only through a reload.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace IMailAPI_NET
{

    public class DomainCollection: MarshalByRefObject, IEnumerable
    {

		[DllImport("IMailsec.dll")]
		static extern int ReturnLbxDomainNames(IntPtr hWnd, int nFlag);

		[DllImport("IMailsec.dll")]
		static extern int ReturnStrDomainNamesDelim(StringBuilder strBuffer, ref int BufLen, char cDelimeter);

        public         ArrayList   DomainArray = new ArrayList();

		// Misc routines
		public int DomainCount
		{
			get
			{
				// Asks the native routine on every read, with a zero window handle and flag zero,
				// so this can differ from Length(), which counts only the hosts that loaded.
				return ReturnLbxDomainNames(new IntPtr(0),0);	
			}
		}

        // Constructor.
		public DomainCollection()
        {
            // Filling the list on construction means a new collection already holds every loadable
            // domain.
            GetDomainCollection();
        }

        public void Remove(string strDomain)
        {
			int i = 0;
	        foreach(DomainData dd in DomainArray)
	        {
		        if (String.Compare(dd.HostName,strDomain,true) == 0) 
		        {
					DomainArray.RemoveAt(i);
					// Leaving the loop right after RemoveAt is required, since continuing to
					// enumerate a modified ArrayList throws; only the first case-insensitive match
					// is removed.
					break;
		        }
				i++;
	        }
        }

		public void Reload()
		{
			DomainArray.Clear();
			GetDomainCollection();
		}

        // Indexer Base Case
        public DomainData this[string strName] 
        {
			get 
            {
				foreach(DomainData dd in DomainArray) 
                {
		            if (String.Compare(dd.HostName, strName, true) == 0)
                    {
			            return dd;
                    }
		        }

				return null;
			}
			set
            {
				// Appends the value whatever name is used, without checking for duplicates or
				// re-sorting.
				DomainArray.Add(value);
			}
        }

        // Indexer Base Case
        public DomainData this[int pos] 
        {
			get 
            {
				if ((pos < 0) || (pos > DomainArray.Count-1))
                {
					throw new IndexOutOfRangeException("Out of range - Domain collection");
                }
				return (DomainData) DomainArray[pos];
			}
			set
            {
				DomainArray[pos] = value;
			}
        }

		public bool GetDomainCollection()
		{
			DomainArray.Clear();

			DomainData dd;
			bool bOk=false;
			// Reserves 256 characters per domain reported by DomainCount; for example, 3 domains
			// give a 768-character buffer.
			int dwLen=256 * DomainCount;
            
			int dwNumDom;
			string strTemp;
			StringBuilder szBuffer = new StringBuilder(dwLen);

			// Get each domain
			if ((dwNumDom = ReturnStrDomainNamesDelim(szBuffer,ref dwLen,'!')) > 0)
			{
				bOk = true;
				int nIndex = 0;
				strTemp = szBuffer.ToString();

				int nNewPos;						//  Index into buffer
				string strName;
				for (int i = 0; i < dwNumDom; i++)
				{
					dd = new DomainData();
					// Becomes negative when no '!' remains. For example, with "a.com!b.com!c.com"
					// and a count of 3, the first two passes get 5 and 5 and leave nIndex at 12,
					// and the third gets -13 and takes the else branch.
					nNewPos = strTemp.IndexOf('!', nIndex) - nIndex;
					// Add to List Collection
					if (nNewPos >= 0)
					{
						strName = szBuffer.ToString(nIndex, nNewPos);
						nIndex += nNewPos + 1;

						// A host whose LoadHost fails is dropped, so the list can hold fewer
						// entries than the native count.
						if (dd.LoadHost(strName))
							DomainArray.Add(dd);

					}
					else
					{
						// No delimiter left, so the rest of the buffer is the last name.
						if (dd.LoadHost(strTemp.Substring(nIndex)))
							DomainArray.Add(dd);
					}

				}
			}
			// sort collection based on  domain number and host name ( #1 always sorted first )
			DomainArray.Sort();
			// True when the native routine returned any domains.
			return bOk;
		}

        // Misc routines
		public int Length()
		{
            return DomainArray.Count;
		}

		public IEnumerator GetEnumerator()
		{
			return DomainArray.GetEnumerator();
		}
	}
}
