/*
 * Gives subclasses one shared load and save path for per-domain registry settings. The public Load
 * and Save open the domain's key under LocalMachine, read-only for Load and writable for Save.
 * They pass the key to the abstract overload, close it in a finally block, and return the matching
 * OnSuccessful hook's result. If the overload throws, the key is still closed and the hook is
 * skipped.
 */
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for IMailAntiSpamBaseEx.
	/// </summary>
	public abstract class IMailAntiSpamBaseEx : IMailPrimary
	{
		protected bool m_bInit;
		protected string m_strDomainName;

		/// <summary>
		/// The empty name makes Load and Save throw NoDomainInContext until DomainName is assigned.
		/// </summary>
		public IMailAntiSpamBaseEx() : base()
		{
			m_strDomainName = string.Empty;
		}

		public IMailAntiSpamBaseEx(string strDomainName) : base()
		{
			m_strDomainName = strDomainName;
			m_bInit = Init();
		}

		public string DomainName
		{
			set
			{
				m_strDomainName = value;
			}
		}

		public abstract bool Load(ref RegistryKey domainKey);
		public abstract bool OnSuccessfulLoad();

		public abstract bool Save(ref RegistryKey domainKey);
		public abstract bool OnSuccessfulSave();

		public bool Load()
		{
			if (m_bInit == false)
			{
				m_bInit = this.Init();
			}

			if (m_strDomainName.Length == 0)
			{
				throw(new IMailAppException(ErrorCode.NoDomainInContext));
			}

			RegistryKey domainKey = null;
			try
			{
				string strDomain = @"Software\Priveren\IMail\Domains\" + m_strDomainName;
				// OpenSubKey returns null for a missing key, and that null is still passed on, so
				// the overload decides how to report it.
				domainKey = Registry.LocalMachine.OpenSubKey(strDomain); // read only
				this.Load(ref domainKey);

			} // try
			catch 
			{

				throw;
			} // catch
			finally
			{
				if (domainKey != null)
				{
					domainKey.Close();
				}
			}


			return this.OnSuccessfulLoad();
		} // load


		public bool Save()
		{
			if (m_strDomainName.Length == 0)
			{
				throw(new IMailAppException(ErrorCode.NoDomainInContext));
			}

			RegistryKey domainKey = null;
			try
			{
				string strDomain = @"Software\Priveren\IMail\Domains\" + m_strDomainName;
				domainKey = Registry.LocalMachine.OpenSubKey(strDomain, true); // writeable
				this.Save(ref domainKey);

			} // try
			catch 
			{
				throw;
			} // catch
			finally
			{
				if (domainKey != null)
				{
					domainKey.Close();
				}
			}

			return this.OnSuccessfulSave();
		} // Save

	} // class
}
