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

		/// <summary>
		/// Two phrases are equal when their texts match, so the collection finds them by value.
		/// </summary>
		public override bool Equals(object obj)
		{
			IMailPhrase other = obj as IMailPhrase;
			return other != null && other.m_strName == m_strName;
		}

		public override int GetHashCode()
		{
			return (m_strName == null) ? 0 : m_strName.GetHashCode();
		}
	}
}
