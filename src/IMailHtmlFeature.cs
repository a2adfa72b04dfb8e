/*
 * Holds nine on/off HTML-feature checks and a NumberToFind count for one domain, read from and
 * written to Features_* values on a registry key passed in by the base class. Each value is read
 * in its own try block, so a missing or unreadable value falls back to false or 0 without
 * disturbing the others. After a save, the domain name is handed to a native export.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for IMailHtmlFeature.
	/// </summary>
	public class IMailHtmlFeature : IMailAntiSpamBase
	{
		/// <summary>
		/// Starts at 1, but Load overwrites it and sets 0 when the registry value is missing or not
		/// stored as a DWORD.
		/// </summary>
		protected int m_lNumberToFind = 1;

		/// <summary>
		/// The StringBuilder is marshalled to the native export as a character buffer holding the
		/// domain name.
		/// </summary>
		[DllImport("iaspam.dll")]
		private static extern bool NotifyHtmlFeatures(StringBuilder sbHostName);

		protected bool	m_bNestedTable;
		protected bool	m_bHyperlink;
		protected bool	m_bScriptTag;
		protected bool	m_bInvalidTag;
		protected bool	m_bImageTag;
		protected bool	m_bDeceptiveURL;
		protected bool	m_bDeceptiveText;
		protected bool	m_bEmbeddedComment;
		protected bool	m_bMailtoHyperlink;
		
		public IMailHtmlFeature() : base()
		{
		}

		/// <summary>
		/// Calls the base class's parameterless Load as soon as construction finishes.
		/// </summary>
		public IMailHtmlFeature(string strDomainName) : base(strDomainName)
		{
			Load();
		}

		public int NumberToFind
		{
			get
			{
				return m_lNumberToFind;
			}
			set
			{
				m_lNumberToFind = value;
			}
		}

		public bool NestedTable
		{
			get
			{
				return m_bNestedTable;
			} 
			set
			{
				m_bNestedTable = value;
			}
		}

		public bool Hyperlink
		{
			get
			{
				return m_bHyperlink;
			} 
			set
			{
				m_bHyperlink = value;
			}
		}

		public bool ScriptTag
		{
			get
			{
				return m_bScriptTag;
			} 
			set
			{
				m_bScriptTag = value;
			}
		}

		public bool InvalidTag
		{
			get
			{
				return m_bInvalidTag;
			} 
			set
			{
				m_bInvalidTag = value;
			}
		}

		public bool ImageTag
		{
			get
			{
				return m_bImageTag;
			} 
			set
			{
				m_bImageTag = value;
			}
		}

		public bool DeceptiveURL
		{
			get
			{
				return m_bDeceptiveURL;
			} 
			set
			{
				m_bDeceptiveURL = value;
			}
		}

		public bool DeceptiveText
		{
			get
			{
				return m_bDeceptiveText;
			} 
			set
			{
				m_bDeceptiveText = value;
			}
		}

		public bool EmbeddedComment
		{
			get
			{
				return m_bEmbeddedComment;
			} 
			set
			{
				m_bEmbeddedComment = value;
			}
		}

		public bool MailtoHyperlink
		{
			get
			{
				return m_bMailtoHyperlink;
			} 
			set
			{
				m_bMailtoHyperlink = value;
			}
		}

		public override bool Load(ref RegistryKey domainKey)
		{
			// A null key is reported as OpenDomainRegKeyErr rather than failing with a
			// NullReferenceException on the first read.
			if (domainKey == null)
			{
				throw(new IMailAppException(ErrorCode.OpenDomainRegKeyErr));
			}

			// remember to set the default.
			try{	m_bNestedTable	= Convert.ToBoolean(domainKey.GetValue("Features_NestedTable", false));} catch (System.Exception) { m_bNestedTable = false; };

			// Convert.ToBoolean accepts a DWORD such as 1 (true) or 0 (false) and the strings True
			// and False; a string such as "1" throws FormatException, which the catch turns into
			// false.
			try{	m_bHyperlink	= Convert.ToBoolean(domainKey.GetValue("Features_Hyperlink", false));} catch (System.Exception) { m_bHyperlink = false; };

			try{	m_bScriptTag	= Convert.ToBoolean(domainKey.GetValue("Features_ScriptTag", false));} catch (System.Exception) { m_bScriptTag = false; };

			try{	m_bInvalidTag	= Convert.ToBoolean(domainKey.GetValue("Features_InvalidTag", false));} catch (System.Exception) { m_bInvalidTag = false; };

			try{	m_bImageTag		= Convert.ToBoolean(domainKey.GetValue("Features_ImageTag", false));} catch (System.Exception) { m_bImageTag = false; };

			try{	m_bDeceptiveURL = Convert.ToBoolean(domainKey.GetValue("Features_DeceptiveURL", false));} catch (System.Exception) { m_bDeceptiveURL = false; };

			try{	m_bDeceptiveText= Convert.ToBoolean(domainKey.GetValue("Features_DeceptiveText", false));} catch (System.Exception) { m_bDeceptiveText= false; };

			try{	m_bEmbeddedComment= Convert.ToBoolean(domainKey.GetValue("Features_EmbeddedComment", false));} catch (System.Exception) { m_bEmbeddedComment = false; };

			try{	m_bMailtoHyperlink= Convert.ToBoolean(domainKey.GetValue("Features_MailtoHyperlink", false));} catch (System.Exception) { m_bMailtoHyperlink = false; };

			// The unboxing cast succeeds only for a DWORD; a string value such as "3" throws
			// InvalidCastException and the count becomes 0.
			try{	m_lNumberToFind = (int) domainKey.GetValue("Features_NumberToFind", 0);} catch (System.Exception) { m_lNumberToFind = 0; };

			return true;
		}

		public override bool Save(ref RegistryKey domainKey)
		{
			if (domainKey == null)
			{
				throw(new IMailAppException(ErrorCode.OpenDomainRegKeyErr));
			}

			try
			{
				// SetValue without a kind stores an int as a DWORD but a bool as a string via
				// ToString, so the flags are written as True or False, which Convert.ToBoolean
				// reads back in Load; NumberToFind stays a DWORD.
				domainKey.SetValue("Features_NestedTable", m_bNestedTable);
				domainKey.SetValue("Features_Hyperlink", m_bHyperlink);
				domainKey.SetValue("Features_ScriptTag", m_bScriptTag);
				domainKey.SetValue("Features_InvalidTag", m_bInvalidTag);
				domainKey.SetValue("Features_ImageTag", m_bImageTag);
				domainKey.SetValue("Features_DeceptiveURL", m_bDeceptiveURL);
				domainKey.SetValue("Features_DeceptiveText", m_bDeceptiveText);
				domainKey.SetValue("Features_EmbeddedComment", m_bEmbeddedComment);
				domainKey.SetValue("Features_MailtoHyperlink", m_bMailtoHyperlink);
				domainKey.SetValue("Features_NumberToFind", m_lNumberToFind);
			}
			catch (System.Exception ex)
			{
				throw (ex);
			}
			return true;
		}

		public override bool OnSuccessfulSave()
		{
			// The domain name is copied into a mutable buffer for the native call, whose result is
			// not checked; true is returned regardless.
			StringBuilder SBHostName = new StringBuilder(this.m_strDomainName);
			if(SBHostName !=  null)
			{
				NotifyHtmlFeatures(SBHostName);
			}
			return true;
		}

	}
}
