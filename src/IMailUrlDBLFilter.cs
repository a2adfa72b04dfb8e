using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace IMailAPI_NET
{
	/// <summary>
	/// URL domain blacklist filter; the list comes from the primary domain or from this domain,
	/// depending on Use.
	/// </summary>
	public class IMailUrlDBLFilter : IMailAntiSpamFilterBaseEx
	{
        [DllImport("iaspam.dll")]
        private static extern bool NotifyUrlDomainBlackList(StringBuilder sbHostName);

        // use settings: own domain list or primary domain list
        private const int USE_OWN = 1;
        private const int USE_PRIMARY = 2;

        #region attributes

        protected int m_lUse = USE_PRIMARY;
        protected int m_lScan = 0;
        #endregion

        #region constructor and destructor

        public IMailUrlDBLFilter() : base("UrlDBL") { }

		public IMailUrlDBLFilter(string strDomainName) :base ("UrlDBL", strDomainName)
        {
            Load();
        }

        #endregion

        #region properties

        public int Use
        {
            get { return m_lUse; }
            set { m_lUse = value; }
        }

        public int Scan
        {
            get { return m_lScan; }
            set { m_lScan = value; }
        }

        // return collection or null on failure
        public IMailUrlDBLCollection UrlDBL
        {
            get
            {
                if (USE_PRIMARY == m_lUse)
                {
                    return new IMailUrlDBLCollection(m_strPrimaryDomainName);
                }
                else if (USE_OWN == m_lUse)
                {
                    return new IMailUrlDBLCollection(m_strDomainName);
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        #region functions

        #region load function

        public override bool Load(ref RegistryKey domainKey)
        {
            if (null == domainKey)
            {
                throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
            }

            try
            {
                // The cast throws for a non-DWord value, which then falls back to the primary
                // domain list.
                m_lUse = (int)domainKey.GetValue("UrlDBL_Use", USE_PRIMARY);
            }
            catch (Exception)
            {
                m_lUse = USE_PRIMARY;
            }

            try
            {
                m_lScan = (int)domainKey.GetValue("UrlDBL_Scan", 0);
            }
            catch (Exception)
            {
                m_lScan = 0;
            }

            return true;
        }

        #endregion

        #region save function

        public override bool Save(ref RegistryKey domainKey)
        {
            if (null == domainKey)
            {
                throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
            }

            try
            {
                // Written without a kind, so int values are stored as DWords.
                domainKey.SetValue("UrlDBL_Use", m_lUse);
                domainKey.SetValue("UrlDBL_Scan", m_lScan);
            }
            catch (Exception e)
            {
                throw e;
            }

            return true;
        }

        #endregion

        #region invoke inside post after save function
        
        // NOTE : no longer going to RegisterWaitForSingleObject to the UrlDBL object
        // only calls NotifyUrlDomainBlackList, letting the UrlDBL.dll call RegisterWaitForSingleObject 
        // on our behalf (help appreciated with this, especially on the dll side.

        public override bool OnSuccessfulSave()
        {
            // Tells the domain service antispam module to reload the asp registry settings by signaling 
            // the correct event object.

            StringBuilder  sbHostName = null;

            // we want to tell DBL object which domains to reload
            if (USE_OWN == m_lUse)
            {
                sbHostName = new StringBuilder(m_strDomainName);
            }
            else
            {
                // 0 or 2 (not used or use primary).
                sbHostName = new StringBuilder(m_strPrimaryDomainName);
            }

            if (null != sbHostName)
            {
                NotifyUrlDomainBlackList (sbHostName);
            }

            // BMH probably needs to reload based must be specifically linked to domain.  Leave
            // this code as it exists.
            // note that WaitHandle closes handle on exit
            EventWaitHandle ewh = null;

            try
            {
                // Also signals the per-domain reload event used by the BMH filter, so both reload
                // after a save.
                string strEvent = "cf-" + m_strDomainName.ToLower();

                ewh = EventWaitHandle.OpenExisting(strEvent);
                ewh.Set();
            }
            catch (Exception)
            {
            }

            if (ewh != null)
            {
                ewh.Close();
            }

            return true;
        }

        #endregion

        #endregion
    }

}
