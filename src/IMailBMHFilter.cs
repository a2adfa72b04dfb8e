/*
 * Holds a domain's single BMH on/off setting, stored as BMH_Enable in the domain registry key
 * passed to Load and Save. The domain-name constructor loads at once. After a successful save, a
 * named event built from the domain name is signalled so that a listener can reload the settings;
 * a missing event is ignored.
 */
using System;
using Microsoft.Win32;
using System.Threading;

namespace IMailAPI_NET
{
	public class IMailBMHFilter : IMailAntiSpamFilterBaseEx, IIMailAntiSpamFilter
	{
        #region attributes

        protected bool m_bEnable = true;

        #endregion

        #region constructor and destructor

        public IMailBMHFilter() : base("BMH") { }
		public IMailBMHFilter(string strDomainName) :base ("BMH", strDomainName)
        {
            Load();
        }

        #endregion

        #region properties

        public bool Enable
        {
            get { return m_bEnable; }
            set { m_bEnable = value; }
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
                // A missing value reads as 1, and any nonzero number converts to true; a value
                // that cannot convert also falls back to enabled.
                m_bEnable = Convert.ToBoolean(domainKey.GetValue("BMH_Enable", 1));
            }
            catch (Exception)
            {
                m_bEnable = true;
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
                // The DWord kind stores the bool as 1 or 0.
                domainKey.SetValue("BMH_Enable", m_bEnable, RegistryValueKind.DWord);
            }
            catch (Exception e)
            {
                throw e;
            }

            return true;
        }

        #endregion

        #region invoke inside post after save function
        
        public override bool OnSuccessfulSave()
        {
           // Tells the domain service antispam module to reload
           // the asp registry settings by signaling the correct
           // event object.

           // note that WaitHandle closes handle on exit
           EventWaitHandle ewh = null;

           try
           {
               // The event name uses the lowercased domain, e.g. Example.COM gives cf-example.com.
               string strEvent = "cf-" + m_strDomainName.ToLower();

               // note possible exception, new for 2.0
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
