/*
 * Keeps a domain's list of trusted addresses and stores it as plain text, one address per line.
 * Every path that adds an address, whether one of the three Add overloads or Load, goes through
 * _AddTrustedAddrEntry, which skips a name already present. The constructor that takes a domain
 * name loads the list at once. After a save, OnSuccessfulSave sets a named event derived from the
 * domain so that whatever waits on it can pick up the new list; if no such event exists, nothing
 * happens.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.Remoting;

// IMailTrustedAddrCollection
namespace IMailAPI_NET
{
    public class IMailTrustedAddrCollection : IMailAntiSpamCollectionBase
    {
        public IMailTrustedAddrCollection() : base("white-list")
        {
        }

        public IMailTrustedAddrCollection(string strDomainName) : base("white-list", strDomainName)
        {
            Load();
        }

        public IMailTrustedAddr this[int pos]
        {
            get
            {
                // Valid positions are 0 through Count - 1; any other pos throws
                // IndexOutOfRangeException.
                if ((pos < 0) || (pos > (this.m_al.Count - 1)))
                {
                    throw new IndexOutOfRangeException();
                }
                return (IMailTrustedAddr)this.m_al[pos];
            }
        }

        public bool Add(IMailTrustedAddr[] trustedAddrs)
        {
            String      failedAdds = String.Empty;

            try
            {
                // An exception from one entry stops the loop and leaves the earlier entries in the
                // list.
                foreach (IMailTrustedAddr ita in trustedAddrs)
                {
                    if (!_AddTrustedAddrEntry(ita))
                    {
                        // we couldn't add this Trusted address,
                        // build a list of failed adds to return in exception
                        if (failedAdds.Length > 0)
                        {
                            failedAdds += ", ";
                        }
                        failedAdds += ita.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
            // check for any addresses we had issues adding...if any exist, throw an App exception
            if (failedAdds.Length > 0)
            {
                throw new ApplicationException(failedAdds);
            }

            return true;
        }

        public bool Add(IMailTrustedAddr trustedAddr)
        {
            return _AddTrustedAddrEntry(trustedAddr);
        }

        public bool Add(string[] addresses)
        {
            String failedAdds = String.Empty;

            try
            {
                foreach (String s in addresses)
                {
                    // Each string is wrapped as a new entry, so duplicates are found by name, as
                    // in the other overloads.
                    if (!_AddTrustedAddrEntry( new IMailTrustedAddr(s) ) )
                    {
                        // we couldn't add this Trusted address,
                        // build a list of failed adds to return in exception
                        if (failedAdds.Length > 0)
                        {
                            failedAdds += ", ";
                        }
                        failedAdds += s;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // check for any addresses we had issues adding...if any exist, throw an App exception
            if (failedAdds.Length > 0)
            {
                throw new ApplicationException(failedAdds);
            }

            return true;
        }

        public bool Remove(IMailTrustedAddr trustedAddr)
        {
            try
            {
                this.m_al.Remove(trustedAddr);
            }
            catch (Exception ex)
            {

                throw ex;
            }

            // Returns true whether or not the address was in the list.
            return true;
        }

        public override bool Load(ref StreamReader sr)
        {
            string strLine = string.Empty;
            IMailTrustedAddr trustedAddr = null;

            while (!sr.EndOfStream)
            {
                strLine = sr.ReadLine();
                if (strLine.Length > 0)
                {
                    try
                    {
                        trustedAddr = new IMailTrustedAddr();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    // The whole line becomes the name without trimming, so " a@x" and "a@x" load
                    // as two entries. The lines "a@x", "" and "a@x" give a single entry.
                    trustedAddr.Name = strLine;
                    _AddTrustedAddrEntry(trustedAddr);
                }
            }

            return (true);
        }

        public override bool Save(ref StreamWriter sw)
        {
            IMailTrustedAddr imailTrustedAddr = null;

            for (Int32 i = 0; i < this.m_al.Count; i++)
            {
                imailTrustedAddr = (IMailTrustedAddr)this.m_al[i];
                // Null elements are skipped, so they do not become blank lines; Load would ignore
                // blank lines anyway.
                if (imailTrustedAddr != null)
                {
                    sw.WriteLine(imailTrustedAddr.Name);
                }
            }

            return (true);
        }

        public override bool OnSuccessfulSave()
        {
            EventWaitHandle  completionEvent = null;

            try
            {
                // The event name is "wl-" plus the lowercased domain, so the domain "Example.COM"
                // gives "wl-example.com".
                String strEvent = "wl-" + m_strDomainName.ToLower();
                // OpenExisting throws when no process has created the event. The catch swallows
                // that, and the save still reports true.
                completionEvent = EventWaitHandle.OpenExisting(strEvent);
                completionEvent.Set();
            }
            catch (Exception)
            {
                // do nothing
            } 
            // The handle is released on both paths; it stays null when opening failed.
            if (completionEvent != null)
            {
                completionEvent.Close();
            }

            return (true);
        }

        /// <summary>
        /// Duplicates are matched with Equals, which compares the names, so an address already in
        /// the list is not added again.
        /// </summary>
        private bool _AddTrustedAddrEntry(IMailTrustedAddr trustedAddr)
        {
            // Returns true on every path that does not throw, including when the entry was a
            // duplicate and was not added.
            try
            {
                Boolean found = false;

                foreach (IMailTrustedAddr t in m_al)
                {
                    if (t.Equals(trustedAddr))
                    {
                        found = true;
                        break;
                    }
                }
                if (found == false)
                {
                    this.m_al.Add(trustedAddr);
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return true;
        }
    }
}
