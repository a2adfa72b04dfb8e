using System;
using Microsoft.Win32;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text;

namespace IMailAPI_NET
{
	/// <summary>
	/// HTML Features Filter class to use or configure HTML Features filter in domain
	/// </summary>
	public class IMailHtmlFeatureFilter: IMailAntiSpamFilterBaseEx, IIMailAntiSpamFilter
	{
		protected int m_lUse;

		/// <summary>
		/// extern function to resolve domain alias
		/// </summary>
		[DllImport("IMailsec.dll")] 
		extern private static bool LocateAliasedHost(StringBuilder sbBuf, StringBuilder sbHostName);

		/// <summary>
		/// Constructor for class IMailHtmlFeatureFilter
		/// </summary>
		public IMailHtmlFeatureFilter () : base ("Features")
		{
		}

		/// <summary>
		/// Constructor for class IMailHtmlFeatureFilter to bind this object to a specific domain
		/// </summary>
		/// <param name="strDomainName">Domain name</param>
		public IMailHtmlFeatureFilter(string strDomainName) : base("Features", strDomainName)
		{
			// This constructor loads the domain's settings at once, so an unknown domain throws
			// here.
			Load();
		}

		/// <summary>
		/// Identify how to use HTML Features Filter. 1 - this domain's filter. 2 - primary domain's filter.
		/// </summary>
		public int Use
		{
			get
			{
				return m_lUse;
			}
			set
			{
				m_lUse = value;
			}
		}

		/// <summary>
		/// Return the HTML Feature filter associated with this filter.
		/// </summary>
		public IMailHtmlFeature HtmlFeature
		{
			get
			{
				// 2 reads the primary domain's features, 1 this domain's, and any other value
				// returns null.
				if (m_lUse == 2)	//use primary domain only
				{
					return new IMailHtmlFeature(m_strPrimaryDomainName);
				}
				else if(m_lUse == 1)	//use this domain
				{
					return new IMailHtmlFeature(m_strDomainName);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Implements from class IMailAntiSpamFilterBaseEx. Register key with domain name.
		/// </summary>
		/// <param name="domainKey">Domain RegistryKey object</param>
		public override bool Load(ref RegistryKey domainKey)
		{
			if (domainKey == null)
				throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);

			try
			{
				m_lUse = (int)domainKey.GetValue("Features_Use", -1);
				// With no Features_Use value, the presence of Features_NestedTable chooses the
				// domain's own filter; without it, the primary domain's filter is used.
				if (m_lUse == -1)
				{
					if (domainKey.GetValue("Features_NestedTable") == null)
						m_lUse = 2;
					else
						m_lUse = 1;
				}
			}
			catch (Exception)
			{
				m_lUse = 2;
			}	

			return true;
		}

		/// <summary>
		/// Implements from class IMailAntiSpamFilterBaseEx. Register key with domain name.
		/// </summary>
		/// <param name="domainKey">Domain RegistryKey object</param>
		public override bool Save(ref RegistryKey domainKey)
		{
			if (domainKey == null)
				throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);

			try
			{
				domainKey.SetValue("Features_Use", m_lUse);	
			}
			catch (Exception x)
			{
				throw x;
			}

			return true;
		}

		/// <summary>
		/// Implements from class IMailAntiSpamFilterBaseEx. To tell SMTP proxy service to apply change.
		/// </summary>
		public override bool OnSuccessfulSave()
		{
			EventWaitHandle evt = null;
			
			try
			{
				// The event name is "cf-" plus the lowercase domain, for example "cf-example.com".
				string evtname = "cf-" + m_strDomainName.ToLower();
				evt = EventWaitHandle.OpenExisting(evtname);
				// If nothing has created the event, OpenExisting throws, which is ignored, and the
				// save still returns true.
				evt.Set();
			}
			catch(Exception)
			{
			}

			if (evt != null)
				evt.Close();
			return true;
		}
	}
}
