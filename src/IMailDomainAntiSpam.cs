/*
 * Holds a domain name and hands out a new content or connection filter bound to that name on each
 * get. A change to DomainName therefore affects only filters obtained afterwards.
 */
namespace IMailAPI_NET
{
    public class IMailDomainAntiSpam
    {
        protected string m_strDomainName;

        public IMailDomainAntiSpam()
        {
            m_strDomainName = string.Empty;
        }

        public IMailDomainAntiSpam(string strDomainName)
        {
            m_strDomainName = strDomainName;
        }

        public IMailContentFilter ContentFilter
        {
            get
            {
                return (new IMailContentFilter(m_strDomainName));
            }
        }

        public IMailConnectionFilter ConnectionFilter
        {
            get
            {
                return (new IMailConnectionFilter(m_strDomainName));
            }
        }

        public string DomainName
        {
            get
            {
                return (m_strDomainName);
            }

            set
            {
                m_strDomainName = value;
            }
        }
    }
}
