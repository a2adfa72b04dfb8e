using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// IMail Phrase Filter Class.
	/// </summary>
	public class IMailPhraseFilter: IMailAntiSpamFilterBaseEx, IIMailAntiSpamFilter
	{
		[DllImport("iaspam.dll", EntryPoint = "NotifyPhraseList")]
		private static extern bool NotifyPhraseList(StringBuilder sbHostName);

		/// <summary>
		/// Leaves settings at their field defaults; only the domain constructor reads the registry.
		/// </summary>
		public IMailPhraseFilter() : base("PF")
		{
		}

		public IMailPhraseFilter(string strDomainName) : base("PF", strDomainName)
		{
			Load();
		}
		protected int m_lUse;
		protected int m_lScan;
		protected bool m_bNormalize;

		/// <summary>
		/// Gets or sets use.
		/// </summary>
		public int Use
		{
			get{ return m_lUse; }
			set{ m_lUse = value; }
		}

		/// <summary>
		/// Gets or sets scan.
		/// </summary>
		public int Scan
		{
			get{ return m_lScan; }
			set{ m_lScan = value; }
		}

		/// <summary>
		/// Gets or sets boolean whether to normalize.
		/// </summary>
		public bool Normalize
		{
			get{ return m_bNormalize; }
			set{ m_bNormalize = value; }
		}


		/// <summary>
		/// Gets phrase list.
		/// </summary>
		public IMailPhraseCollection PhraseList
		{
			get 
			{ 
				// PF_Use 2 uses the primary domain's phrase list, 1 uses this domain's own list,
				// and any other value gives null. Each get builds and loads a new collection.
				if (m_lUse == 2)
					return new IMailPhraseCollection(m_strPrimaryDomainName);
				else if (m_lUse == 1)
					return new IMailPhraseCollection(m_strDomainName);

				return null;
			}
		}

		/// <summary>
		/// Load the Phrase Filter settings read from registry.
		/// </summary>
		/// <param name="domainKey">Microsoft.Win32.RegistryKey</param>
		/// <returns>True if successful</returns>
		public override bool Load(ref RegistryKey domainKey)
		{
			if (domainKey == null)
				throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);

			try
			{
				// A legacy PF_Enabled value is moved to PF_Use and then deleted, so this migration
				// runs at most once per domain.
				m_lUse = (int)domainKey.GetValue("PF_Enabled", -1);
				if (m_lUse == -1)
					m_lUse = (int)domainKey.GetValue("PF_Use", 2);
				else
				{
					// The key given here is read-only, so the move goes through a writable one.
					using (RegistryKey rwKey = Registry.LocalMachine.OpenSubKey(@"Software\Priveren\IMail\Domains\" + m_strDomainName, true))
					{
						rwKey.DeleteValue("PF_Enabled");
						rwKey.SetValue("PF_Use", m_lUse);
					}
				}
			}
			catch (Exception)
			{
				// A missing key or a non-integer value falls back to 2.
				m_lUse = 2;
			}

			try
			{
				m_lScan = (int)domainKey.GetValue("PF_Scan", 2);
			}
			catch (Exception)
			{
				m_lScan = 2;
			}

			try
			{
				// An absent value defaults to 1, which is true. A value that cannot be converted
				// gives false.
				m_bNormalize = Convert.ToBoolean(domainKey.GetValue("PF_Normalize", 1));
			}
			catch (Exception)
			{
				m_bNormalize = false;
			}

			return true;
		}

		/// <summary>
		/// Save the Phrase Filter settings to registry.
		/// </summary>
		/// <param name="domainKey">Microsoft.Win32.RegistryKey</param>
		/// <returns>True if successful</returns>
		public override bool Save(ref RegistryKey domainKey)
		{
			if (domainKey == null)
				throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);

			try
			{
				domainKey.SetValue("PF_Use", m_lUse);
				domainKey.SetValue("PF_Scan", m_lScan);
				// Stored as a DWORD so that Convert.ToBoolean in Load reads it back.
				domainKey.SetValue("PF_Normalize", m_bNormalize, RegistryValueKind.DWord);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return true;
		}

		/// <summary>
		/// Called on successful saving of the Phrase Filter settings. Notify Phrase Filter to reload the settings.
		/// </summary>
		/// <returns>True if successful</returns>
		public override bool OnSuccessfulSave()
		{
			StringBuilder strDomain = new StringBuilder(m_strDomainName);
			// After the native notify call, the named event "cf-" plus the lower-cased domain is
			// also signalled. If no process has created that event, OpenExisting throws and the
			// exception is ignored.
			NotifyPhraseList(strDomain);

			EventWaitHandle hWH = null;
			try
			{
				string strName = "cf-"  + m_strDomainName.ToLower();
				hWH = EventWaitHandle.OpenExisting(strName);
				hWH.Set();
			}
			catch (Exception) {}

			// The handle is closed whether or not Set succeeded.
			if (hWH != null)
				hWH.Close();

			return true;
		}
	}
}
