using System;

namespace IMailAPI_NET
{
	/// <summary>
	/// IMail Phrase Class.
	/// </summary>
	public class IMailPhrase : MarshalByRefObject
	{
		/// <summary>
		/// Name starts as an empty string rather than null.
		/// </summary>
		public IMailPhrase()
		{
			m_strName = string.Empty;
		}

		public IMailPhrase(string strPhrase)
		{
			m_strName = strPhrase;
		}
		

		protected string m_strName;
		public string Name
		{
			get{ return m_strName; }
			set{ m_strName = value; }
		}
	}
}
