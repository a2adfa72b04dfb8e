/*
 * Holds one trusted address and mask pair as plain strings, with value equality over both fields.
 */
using System;

namespace IMailAPI_NET
{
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

		/// <summary>
		/// Two entries are equal when their addresses and masks match, so the collection finds them
		/// by value.
		/// </summary>
		public override bool Equals(object obj)
		{
			IMailTrustedIPAddr other = obj as IMailTrustedIPAddr;
			return other != null && other.m_strAddress == m_strAddress && other.m_strMask == m_strMask;
		}

		/// <summary>
		/// Hashes the address alone. Equal entries share an address and so share a hash, while
		/// entries differing only by mask simply collide.
		/// </summary>
		public override int GetHashCode()
		{
			return (m_strAddress == null) ? 0 : m_strAddress.GetHashCode();
		}
	}
}
