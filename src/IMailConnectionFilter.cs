/*
 * Holds a domain name and passes it to a new IMailSPF or IMailConnectionChecks on each property
 * read; nothing is cached.
 */
using System;

namespace IMailAPI_NET
{
	public class IMailConnectionFilter : MarshalByRefObject
	{
		private string m_strDomainName;

		public IMailConnectionFilter(string strDomainName)
		{
			m_strDomainName = strDomainName;
		}

		public IMailSPF SPF
		{
			get
			{
				return new IMailSPF(m_strDomainName);
			}
		}

		public IMailConnectionChecks ConnectionChecks
		{
			get
			{
				return new IMailConnectionChecks(m_strDomainName);
			}
		}
		
	}
}
