using System;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for IMailUrlDBL.
	/// </summary>
	public class IMailUrlDBL : System.MarshalByRefObject
	{
	public IMailUrlDBL()
	{
		m_strName = "";

	}

	public IMailUrlDBL(string strUrlDBL)
	{
		m_strName = strUrlDBL;

	}
  
	public string Name
	{
		get
		{
			return(m_strName);
		}
		set
		{
			m_strName = value;

		}
	}

		/// <summary>
		/// Holds the name; both constructors set it, never to null.
		/// </summary>
		protected string m_strName;

		/// <summary>
		/// Two entries are equal when their names match, so the collection finds them by value.
		/// </summary>
		public override bool Equals(object obj)
		{
			IMailUrlDBL other = obj as IMailUrlDBL;
			return other != null && other.m_strName == m_strName;
		}

		public override int GetHashCode()
		{
			return (m_strName == null) ? 0 : m_strName.GetHashCode();
		}
	}
}
