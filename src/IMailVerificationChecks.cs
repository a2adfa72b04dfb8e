/*
 * Holds three per-domain verification switches, loads them from and saves them to DWORD registry
 * values on a key supplied by the base class, and after a save signals a named system event if one
 * exists.
 */
using System;
using System.Threading;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for IMailVerificationChecks.
	/// </summary>
	public class IMailVerificationChecks : IMailAntiSpamBase
	{

		protected bool m_bVerifyHELO;
		protected bool m_bVerifyMailFrom;
		protected bool m_bPerformRevDNS;

		public IMailVerificationChecks() : base()
		{
		}

		public IMailVerificationChecks(string strDomainName) : base(strDomainName)
		{
			Load();
		}

		public bool VerifyHELO
		{
			get
			{
				return m_bVerifyHELO;
			} 
			set
			{
				m_bVerifyHELO = value;
			}
		}

		public bool VerifyMailFrom
		{
			get
			{
				return m_bVerifyMailFrom;
			} 
			set
			{
				m_bVerifyMailFrom = value;
			}
		}

		public bool PerformRevDNS
		{
			get
			{
				return m_bPerformRevDNS;
			} 
			set
			{
				m_bPerformRevDNS = value;
			}
		}

		public override bool Load(ref RegistryKey domainKey)
		{
			if (domainKey == null)
			{
				throw(new IMailAppException(ErrorCode.OpenDomainRegKeyErr));
			}

			// A missing value reads as 0, which Convert.ToBoolean turns into false; if conversion
			// throws, the field keeps its current value.
			try{	m_bVerifyHELO = Convert.ToBoolean(domainKey.GetValue("ValidateHELO", 0));} catch (System.Exception) {};

			try{	m_bVerifyMailFrom = Convert.ToBoolean(domainKey.GetValue("ValidateFROM", 0));} catch (System.Exception) {};

			try {	m_bPerformRevDNS = Convert.ToBoolean(domainKey.GetValue("RevDNSAgent", 0));} catch (System.Exception) {};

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
				// With DWord kind the bool is converted to an int, so true is stored as 1 and
				// false as 0.
				domainKey.SetValue("ValidateHELO", m_bVerifyHELO, RegistryValueKind.DWord);
				domainKey.SetValue("ValidateFROM", m_bVerifyMailFrom, RegistryValueKind.DWord);
				domainKey.SetValue("RevDNSAgent", m_bPerformRevDNS, RegistryValueKind.DWord);
			}
			catch (System.Exception ex)
			{
				throw (ex);
			}
			return true;
		}

		public override bool OnSuccessfulSave()
		{
			// signal the blacklist event.
			EventWaitHandle oEvent = null;
			try
			{
				// OpenExisting throws when no event with this name exists; that exception is
				// swallowed, so the save still reports true.
				oEvent = EventWaitHandle.OpenExisting("IASpamBlacklists");
				oEvent.Set();
			}
			catch (System.Exception){}


			// Close releases the handle whether or not Set succeeded.
			if (oEvent != null)
				oEvent.Close();

			return true;
		}

	}
}
