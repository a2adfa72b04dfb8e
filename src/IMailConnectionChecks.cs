using System;
using System.Threading;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// IMail Connection Checks Class.
	/// </summary>
	public class IMailConnectionChecks : IMailAntiSpamBase
	{
		/// <summary>
		/// Settings keep their field defaults and no domain is read.
		/// </summary>
		public IMailConnectionChecks()
		{
		}

		public IMailConnectionChecks(string strDomainName) : base(strDomainName)
		{
			Load();
		}

		protected bool m_bDeleteMessage;
		protected bool m_bModifySubject;
		protected int m_lRejectCount;
		protected string m_strSubject = "X-IMail-SPAM-Connection";
	
		/// <summary>
		/// Gets or sets boolean deleting message.
		/// </summary>
		public bool DeleteMessage
		{
			get{ return m_bDeleteMessage; }
			set{ m_bDeleteMessage = value; }
		}
	
		/// <summary>
		/// Gets or sets boolean whether to modify a subject.
		/// </summary>
		public bool ModifySubject
		{
			get{ return m_bModifySubject; }
			set{ m_bModifySubject = value; }
		}

		/// <summary>
		/// Gets or sets reject count.
		/// </summary>
		public int RejectCount
		{
			get{ return m_lRejectCount; }
			set{ m_lRejectCount = value; }
		}

		/// <summary>
		/// Gets or sets subject.
		/// </summary>
		public string Subject
		{
			get{ return m_strSubject; }
			set{ m_strSubject = value; }
		}

		/// <summary>
		/// Load the Connection Checks settings read from registry.
		/// </summary>
		/// <param name="domainKey">Microsoft.Win32.RegistryKey</param>
		/// <returns>True if successful</returns>
		public override bool Load(ref RegistryKey domainKey)
		{
			if (domainKey == null)
				throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);

			// Reject count
			try
			{
				// A missing key or a non-integer value leaves the count at 0.
				m_lRejectCount = (int)domainKey.GetValue("BlkListCount", 0);
			}
			catch (Exception)
			{
				m_lRejectCount = 0;
			}

			// Delete message
			try
			{
				// A nonzero BlkListAction means the message is deleted.
				m_bDeleteMessage = Convert.ToBoolean(domainKey.GetValue("BlkListAction", 0));
			}
			catch (Exception)
			{
				m_bDeleteMessage = false;
			}

			// Boolean for whether to modify subject
			try
			{
				m_bModifySubject = Convert.ToBoolean(domainKey.GetValue("Connection_ModifySubject", 0));
			}
			catch (Exception)
			{
				m_bModifySubject = false;
			}

			// Message tag
			try
			{
				// A missing or empty value falls back to the default tag, so Subject is never
				// empty after Load.
				m_strSubject = domainKey.GetValue("Connection_Subject", string.Empty).ToString();
			}
			catch (Exception)
			{
				m_strSubject = "X-IMail-SPAM-Connection";
			}
			if (m_strSubject.Length == 0)
				m_strSubject = "X-IMail-SPAM-Connection";

			return true;
		}

		/// <summary>
		/// Save the Connection Checks settings to registry.
		/// </summary>
		/// <param name="domainKey">Microsoft.Win32.RegistryKey</param>
		/// <returns>True if successful</returns>
		public override bool Save(ref RegistryKey domainKey)
		{
			if (domainKey == null)
				throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);

			// Booleans are written as DWORD 0/1 so that Load's Convert.ToBoolean reads them back.
			// On failure, values written before the error remain in the registry.
			try
			{
				// Reject count
				domainKey.SetValue("BlkListCount", m_lRejectCount);

				// Delete message
				domainKey.SetValue("BlkListAction", m_bDeleteMessage, RegistryValueKind.DWord);

				// Boolean for whether to modify subject
				domainKey.SetValue("Connection_ModifySubject", m_bModifySubject, RegistryValueKind.DWord);

				// Message tag
				domainKey.SetValue("Connection_Subject", m_strSubject);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return true;
		}

		/// <summary>
		/// Called on successful saving of the Connection Checks settings. Notify Connection Checks to reload the settings.
		/// </summary>
		/// <returns>True if successful</returns>
		public override bool OnSuccessfulSave()
		{
			EventWaitHandle hWH = null;
			try
			{
				// This single event name does not include the domain, so every domain signals the
				// same event. If the event does not exist, the exception is ignored.
				hWH = EventWaitHandle.OpenExisting("IASpamBlacklists");
				hWH.Set();
			}
			catch (Exception) {}

			if (hWH != null)
				hWH.Close();

			return true;
		}

		/// <summary>
		/// Gets IMailDNSBlackListCollection.
		/// </summary>
		public IMailDNSBlackListCollection DNSBlackLists
		{
			// Each access builds a new collection loaded for this domain.
			get{ return new IMailDNSBlackListCollection(m_strDomainName); }
		}

		/// <summary>
		/// Gets IMailVerificationChecks
		/// </summary>
		public IMailVerificationChecks VerificationChecks
		{
			// Each access builds a new instance for this domain.
			get{ return new IMailVerificationChecks(m_strDomainName); }
		}
	}
}
