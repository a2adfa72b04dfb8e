/*
 * A single trusted address that counts as equal to another when their names are equal, with a hash
 * code that agrees with that equality.
 */
using System;
using System.Runtime.Remoting;
// IMailTrustedAddr
namespace IMailAPI_NET
{
    public class IMailTrustedAddr : System.MarshalByRefObject
    {

        private string m_strName;

        public IMailTrustedAddr()
        {
            m_strName = String.Empty;
        }

        public IMailTrustedAddr( string strAddress )
        {
            m_strName = strAddress;
        }

        public String Name
        {
            get
            {
                return (m_strName);
            }
            set
            {
                m_strName = value;
            }
        }

        /// <summary>
        /// Two entries are equal when their names match, so the collection finds them by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            IMailTrustedAddr other = obj as IMailTrustedAddr;
            // The string == is ordinal and case-sensitive, so "A@x" and "a@x" are two separate
            // entries; two null names count as equal.
            return other != null && other.m_strName == m_strName;
        }

        public override int GetHashCode()
        {
            // A null name hashes to 0, so equal entries always give equal hashes.
            return (m_strName == null) ? 0 : m_strName.GetHashCode();
        }
    }
}
