using System;

namespace IMailAPI_NET
{
	/// <summary>
	/// Holds an address and mask as text. Neither is parsed or checked.
	/// </summary>
	public class IMailTrustedIPAddr : MarshalByRefObject
	{
		private string m_strMask;
		private string m_strAddress;

		public IMailTrustedIPAddr()
		{
			m_strMask = String.Empty;
			m_strAddress = String.Empty;
		}

		public IMailTrustedIPAddr(string strAddress, string strMask)
		{
			m_strMask = strMask;
			m_strAddress = strAddress;
		}

		public string Mask
		{
			get
			{
				return m_strMask;
			}
			set
			{
				m_strMask = value;
			}
		}

		public string Address
		{
			get
			{
				return m_strAddress;
			}
			set
			{
				m_strAddress = value;
			}
		}
	}
}
