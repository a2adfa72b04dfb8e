/*
 * Holds one domain's statistical-filter settings. They are loaded from SF_ registry values when
 * the object is built with a domain name and written back by Save. A successful save signals the
 * same cf-<domain> named event that the content filter uses. Use also chooses which domain's
 * exclude list StatExcludeList builds.
 */
using System;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	public class IMailStatisticalFilter:IMailAntiSpamFilterBaseEx, IIMailAntiSpamFilter
	{
		// statistical filter - value must stay 2
		protected int				m_lUse					= 2;	// def = 2
		// new word probability must be 40
		protected int				m_lNewWordProb			= 40;
		// below spam probability should be 90
		protected int				m_lSpamEMailProb		= 90;
		// statistical filter: the number of words to use must be 15
		protected int				m_lNumberOfWordsToUse	= 15;

		/// <summary>
		/// Without a domain name nothing is loaded, so the field defaults stand.
		/// </summary>
		public IMailStatisticalFilter():base("SF"){}

		/// <summary>
		/// Construts and loads settings via regisrty entries
		/// </summary>
		/// <param name="strDomainName"></param>
		public IMailStatisticalFilter(string strDomainName):base("SF", strDomainName){
			Load();
		}

		public int Use{
			get		{return m_lUse;}
			set		{m_lUse = value;}
		}
		public int NewWordProbability{
			get		{return m_lNewWordProb;}
			set		{m_lNewWordProb = value;}
		}
		public int SpamEMailProbability{
			get		{return m_lSpamEMailProb;}
			set		{m_lSpamEMailProb = value;}
		}
		public int NumberOfWordsToUse{
			get		{return m_lNumberOfWordsToUse;}
			set		{m_lNumberOfWordsToUse = value;}
		}

		public IMailStatExcludeCollection StatExcludeList{
			get		{
				// Use 2 builds the list for the primary domain, 1 builds it for this domain, and
				// any other value gives null. Each get builds a new collection.
				if (m_lUse == 2){
					return new IMailStatExcludeCollection(m_strPrimaryDomainName);
				}
				else if(m_lUse == 1){
					return new IMailStatExcludeCollection(m_strDomainName);
				}
				else
					return null;
			}
		}


		public override bool Load(ref RegistryKey domainKey){
			if (domainKey == null){
				throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
			}
			try{
				// A legacy SF_Enabled value, when present, takes precedence over SF_Use and is
				// moved to SF_Use. A value stored as anything but a DWORD fails the Int32 cast.
				// Any failure in this block, the move included, leaves Use at 2.
				m_lUse = (Int32)domainKey.GetValue("SF_Enabled", -1);
				if (m_lUse == -1)
					m_lUse = (Int32)domainKey.GetValue("SF_Use", 2);
				else{
					// The key given here is read-only, so the move goes through a writable one.
					using (RegistryKey rwKey = Registry.LocalMachine.OpenSubKey(@"Software\Priveren\IMail\Domains\" + m_strDomainName, true)){
						rwKey.DeleteValue("SF_Enabled");
						rwKey.SetValue("SF_Use", m_lUse);
					}
				}
			}
			catch(Exception){m_lUse = 2;}

			// Each setting falls back to its default on its own, so one unreadable value does not
			// reset the others.
			try{m_lNewWordProb = (Int32)domainKey.GetValue("SF_NewWordProb", 40);}catch(Exception){m_lNewWordProb	= 40;}
			try{m_lSpamEMailProb = (Int32)domainKey.GetValue("SF_SpamEMailProb", 90);}catch(Exception){m_lSpamEMailProb	= 90;}
			try{m_lNumberOfWordsToUse = (Int32)domainKey.GetValue("SF_NumberOfWordsToUse", 15);}catch(Exception){m_lNumberOfWordsToUse	= 15;}

			return true;
		}

		public override bool Save(ref RegistryKey domainKey){
			if (domainKey == null){
				throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
			}
			try{
				// Plain int values are written as DWORDs, which matches the Int32 casts in Load.
				domainKey.SetValue("SF_Use", m_lUse);

				domainKey.SetValue("SF_NewWordProb", m_lNewWordProb);

				domainKey.SetValue("SF_SpamEMailProb", m_lSpamEMailProb);

				domainKey.SetValue("SF_NumberOfWordsToUse", m_lNumberOfWordsToUse);
			}
			catch (Exception e){
				throw e;		
			}

			return true;
		}
		public override bool OnSuccessfulSave(){
			System.Threading.EventWaitHandle h = null;
			try
			{
				string strEventName = "cf-" + m_strDomainName.ToLower();
				h = System.Threading.EventWaitHandle.OpenExisting(strEventName);
				h.Set();
			}
			catch (Exception){}

			if (h != null)
				h.Close();
			
			return true;
		}
	}
}
