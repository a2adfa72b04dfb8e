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
	}
}
