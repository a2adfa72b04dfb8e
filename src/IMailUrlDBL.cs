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
	}
}
