/*
 * Keeps a list of IMailAB entries, each with an enable flag, a type code, an action code and a
 * content string, and turns that list to and from lines of text. Every entry, whether it comes
 * from Add or from Load, goes through _AddABEntry, which drops an entry that IMailAB.Equals
 * matches against one already present. The constructor that takes a domain name calls Load() at
 * once, while the parameterless one does not load. Save writes one line per entry in the same
 * comma layout that Load reads back.
 */
using System;
using System.IO;
using System.Runtime.Remoting;

// IMailABCollection
namespace IMailAPI_NET
{
    public class IMailABCollection : IMailAntiSpamCollectionBase
    {
        public IMailABCollection() : base("ab")
        {
        }

        public IMailABCollection(string strDomainName) : base("ab", strDomainName)
        {
            Load();
        }

        public IMailAB this[int pos]
        {
            get
            {
                // Any pos outside 0 through Count - 1 throws IndexOutOfRangeException, so on an
                // empty list every pos throws.
                if ((pos < 0) || (pos > (this.m_al.Count - 1)))
                {
                    throw new IndexOutOfRangeException();
                }
                return (IMailAB)this.m_al[pos];
            }
        }

        public bool Add(IMailAB imailAB)
        {
            return _AddABEntry(imailAB);
        }

        public bool Remove(IMailAB imailAB)
        {
            try
            {
                this.m_al.Remove(imailAB);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Returns true whether or not the entry was in the list.
            return true;
        }

        public override bool Load(ref StreamReader sr)
        {
            String      strLine = String.Empty;
            IMailAB     imailAB = null;

            while (!sr.EndOfStream)
            {
                strLine = sr.ReadLine();
                if (strLine.Length > 0)
                {
                    try
                    {
                        imailAB = new IMailAB();
                    }
                    catch (Exception ex)
                    {
                        sr.Close();
                        throw ex;
                    }

                    // Fields sit at fixed offsets: enable at 0, type at 2, action at 4 and content
                    // from 6 on, with the separators at 1, 3 and 5 skipped. For example,
                    // "1,2,0,abc" gives Enable true, Type 2, Action 0 and Content "abc". Only '1'
                    // enables. A nonblank line shorter than six characters throws and ends the
                    // load.
                    imailAB.Enable = (strLine[0] == '1') ? true : false;
                    imailAB.Type = strLine[2] - '0';
                    imailAB.Action = strLine[4] - '0';
                    imailAB.Content = strLine.Substring(6);
                    _AddABEntry(imailAB);
                }
            }

            return (true);
        }

        public override bool Save(ref StreamWriter sw)
        {
            IMailAB imailAB = null;

            for (Int32 i = 0; i < this.m_al.Count; i++)
            {
                imailAB = (IMailAB)this.m_al[i];
                sw.WriteLine("{0},{1},{2},{3}", imailAB.Enable ? "1" : "0", imailAB.Type, imailAB.Action, imailAB.Content);
            }

            return (true);
        }

        public override bool OnSuccessfulSave()
        {
            return (true);
        }

        /// <summary>
        /// Returns true in both cases, whether the entry was added or dropped as a duplicate.
        /// </summary>
        private bool _AddABEntry(IMailAB imailAB)
        {
            Boolean bFound = false;

            foreach (IMailAB ia in this.m_al)
            {
                if (ia.Equals(imailAB))
                {
                    bFound = true;
                    break;
                }
            }

            if (bFound == false)
            {
                this.m_al.Add(imailAB);
            }

            return true;
        }
    }
}
