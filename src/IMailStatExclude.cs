using System;

namespace IMailAPI_NET
{
	/// <summary>
	/// Holds one word. The name marks it as excluded from statistics.
	/// </summary>
	public class IMailStatExclude : MarshalByRefObject
	{
		protected string m_strWord;

		public IMailStatExclude()
		{
			m_strWord = String.Empty;
		}

		public IMailStatExclude(string strWord)
		{
			m_strWord = strWord;
		}

		public string Word
		{
			get
			{
				return m_strWord;
			}
			set
			{
				m_strWord = value;
			}
		}

		/// <summary>
		/// Two entries are equal when their words match, so the collection finds them by value.
		/// </summary>
		public override bool Equals(object obj)
		{
			IMailStatExclude other = obj as IMailStatExclude;
			return other != null && other.m_strWord == m_strWord;
		}

		public override int GetHashCode()
		{
			return (m_strWord == null) ? 0 : m_strWord.GetHashCode();
		}
	}
}
