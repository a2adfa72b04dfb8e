using System;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Base class to identify each filter.
	/// </summary>
	public abstract class IMailAntiSpamFilterBaseEx : IMailPrimary
	{
		protected bool m_bInit;
		protected bool m_bModifySubject;
		protected string m_strPrefix;
		protected string m_strDomainName;
		/// <summary>
		/// 2 is the default action, used when the value is missing or unreadable.
		/// </summary>
		protected int m_lOnMatchAction = 2;
		protected string m_strSubject = string.Empty;
		protected string m_strRecipient = string.Empty;

		/// <summary>
		/// Constructor with proper parameter to identify the filter.
		/// </summary>
		/// <param name="strPrefix">The prefix used to identify the specific filter.</param>
		public IMailAntiSpamFilterBaseEx(string strPrefix)
		{
			m_strPrefix = strPrefix;
			m_strDomainName = string.Empty;
		}

		/// <summary>
		/// Constructor with proper parameter to identify the filter with a specific domain.
		/// </summary>
		/// <param name="strPrefix">The prefix used to identify the specific filter.</param>
		/// <param name="strDomainName">The name used to identify the specific domain.</param>
		public IMailAntiSpamFilterBaseEx(string strPrefix, string strDomainName)
		{
			m_strPrefix = strPrefix;
			m_strDomainName = strDomainName;
			// Only the domain constructor calls Init; the prefix-only constructor defers it to
			// Load.
			m_bInit = Init();
		}

		/// <summary>
		/// Abstract method for child classes to add setting parameter when loading.
		/// </summary>
        public abstract bool Load(ref RegistryKey domainKey);

		/// <summary>
		/// Abstract method for child classes to add setting parameter when saving.
		/// </summary>
        public abstract bool Save(ref RegistryKey domainKey);

		/// <summary>
		/// Abstract method for child classes to apply change.
		/// </summary>
		public abstract bool OnSuccessfulSave();

		/// <summary>
		/// Get or Set the action to filter when match happen.
		/// </summary>
		public int OnMatchAction
		{
			get
			{
				return m_lOnMatchAction;
			}
			set
			{
				m_lOnMatchAction = value;
			}
		}

		/// <summary>
		/// Get and Set whether to insert custom header subject.
		/// </summary>
		public bool EnableModifySubject
		{
			get
			{
				return m_bModifySubject;
			}
			set
			{
				m_bModifySubject = value;
			}
		}

		/// <summary>
		/// Get and Set custom header subject.
		/// </summary>
		public string Subject
		{
			get
			{
				return m_strSubject;
			}
			set
			{
				m_strSubject = value;
			}
		}

		/// <summary>
		/// Get and Set recipient of matching messages.
		/// </summary>
		public string Recipient
		{
			get
			{
				return m_strRecipient;
			}
			set
			{
				m_strRecipient = value;
			}
		}

		/// <summary>
		/// Get and Set domain name.
		/// </summary>
		public string DomainName
		{
			set
			{
				m_strDomainName = value;
			}
		}

		/// <summary>
		/// Load the setting from registry.
		/// </summary>
		public bool Load()
		{
			if (!m_bInit)
			{
				m_bInit = Init();
			}
			if (m_strDomainName.Length == 0)
				throw new IMailAppException(ErrorCode.NoDomainInContext);

			RegistryKey domainKey = null;
			try
			{
				string strDomainKey = @"Software\Priveren\IMail\Domains\" + m_strDomainName;
				domainKey = Registry.LocalMachine.OpenSubKey(strDomainKey);
				// OpenSubKey returns null for an unknown domain; the subclass Load must throw in
				// that case, because the code below uses domainKey without checking it.
				Load(ref domainKey);
			}
			catch
			{
				if(domainKey != null)
					domainKey.Close();

				throw;
			}

			if (m_strPrefix.Length == 0)
			{
				domainKey.Close();
				throw new IMailAppException(ErrorCode.NoPrefix);
			}
			try
			{
				// The cast needs a DWORD value; any other type falls back to 2.
				m_lOnMatchAction = (int)domainKey.GetValue(m_strPrefix + "_OnMatchAction", 2);
			}
			catch (Exception)
			{
				m_lOnMatchAction = 2;
			}

			// Action 1 defaults the recipient to "root-bulk" and action 3 to "bulk"; other actions
			// clear it.
			if (m_lOnMatchAction == 1)
			{
				try
				{
					m_strRecipient = domainKey.GetValue(m_strPrefix + "_ForwardTo", "root-bulk").ToString();
				}
				catch (Exception) {
					m_strRecipient = "root-bulk";
				}
			}
			else if ( m_lOnMatchAction == 3 ) {

				try
				{
					m_strRecipient = domainKey.GetValue(m_strPrefix + "_ForwardTo", "bulk").ToString();
				}
				catch (Exception) {
					m_strRecipient = "bulk";
				}
			}
			else
			{
				m_strRecipient = string.Empty;
			}

			//Load subject modification
			try
			{
				// The value is stored as a DWORD, and any nonzero number reads as true.
				m_bModifySubject = Convert.ToBoolean(domainKey.GetValue(m_strPrefix + "_ModifySubject", 0));
			}
			catch (Exception)
			{
				m_bModifySubject = false;
			}

			if (m_bModifySubject)
			{
				string strSubject = string.Empty;
				// The default subject header depends on the prefix; an unknown prefix gives an
				// empty default.
				if (String.Compare(m_strPrefix, "PF", false) == 0)
					strSubject = "X-IMail-SPAM-Phrase";
				else if (String.Compare(m_strPrefix, "SF", false) == 0)
					strSubject = "X-IMail-SPAM-Statistical";
				else if (String.Compare(m_strPrefix, "BMH", false) == 0)
					strSubject = "X-IMail-SPAM-Broken-MIME-Header";
				else if (String.Compare(m_strPrefix, "Features", false) == 0)
					strSubject = "X-IMail-SPAM-HTML-Features";
				else if (String.Compare(m_strPrefix, "UrlDBL", false) == 0)
					strSubject = "X-IMail-SPAM-URL-DBL";

				try
				{
					m_strSubject = domainKey.GetValue(m_strPrefix + "_Subject", strSubject).ToString();
				}
				catch (Exception)
				{
					m_strSubject = strSubject;
				}
			}
			else
			{
				m_strSubject = string.Empty;
			}

			domainKey.Close();

			return true;
		}

		/// <summary>
		/// Save the setting to registry.
		/// </summary>
        public bool Save()
        {
            if (m_strDomainName.Length == 0)
                throw new IMailAppException(ErrorCode.NoDomainInContext);

            RegistryKey domainKey = null;
            try
            {
                string strDomainKey = @"Software\Priveren\IMail\Domains\" + m_strDomainName;
                // The key is opened writable; without the second argument, SetValue would throw.
                domainKey = Registry.LocalMachine.OpenSubKey(strDomainKey, true);
                Save(ref domainKey);
            }
            catch
            {
                if (domainKey != null)
                    domainKey.Close();

                throw;
            }

            if (m_strPrefix.Length == 0)
            {
                domainKey.Close();
                throw new IMailAppException(ErrorCode.NoPrefix);
            }
            try
            {
                domainKey.SetValue(m_strPrefix + "_OnMatchAction", m_lOnMatchAction);
                domainKey.SetValue(m_strPrefix + "_ForwardTo", m_strRecipient);

                //Save subject modification
                //0 if false; 1 if true
                domainKey.SetValue(m_strPrefix + "_ModifySubject", m_bModifySubject, RegistryValueKind.DWord);
                domainKey.SetValue(m_strPrefix + "_Subject", m_strSubject);
            }
            catch (Exception x)
            {
                domainKey.Close();
                throw x;
            }
            domainKey.Close();

            return OnSuccessfulSave();
        }
	}
}
