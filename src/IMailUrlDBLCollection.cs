using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
	/// <summary>
	/// IMail URL Blacklist Collection Class.
	/// </summary>
	public class IMailUrlDBLCollection:IMailAntiSpamCollectionBase
	{
		[DllImport("iaspam.dll", EntryPoint = "NotifyUrlDomainBlackList")]
		private static extern bool NotifyUrlDomainBlackList(StringBuilder sbHostName);

		/// <summary>
		/// Leaves the list empty; only the domain constructor loads from storage.
		/// </summary>
		public IMailUrlDBLCollection():base("url-domain-bl")
		{
		}

		/// <summary>
		/// Loads at once, so saved entries are present when the constructor returns.
		/// </summary>
		public IMailUrlDBLCollection(string strDomainName):base("url-domain-bl", strDomainName)
		{
			Load();
		}

		/// <summary>
		/// Gets the IMailUrlDBL at specified position.
		/// </summary>
		public IMailUrlDBL this[int pos]
		{
			get 
			{ 
				// Any position outside 0..Count-1 throws, including every index on an empty
				// collection.
				if (pos < 0 || pos > (m_al.Count -1))
					throw new IndexOutOfRangeException();
				return (IMailUrlDBL)m_al[pos]; 
			}
		}

		/// <summary>
		/// Add multiple url domain blacklist entries with a set of string.
		/// </summary>
		/// <param name="astrUrlDBL">string[]</param>
		/// <returns>True if successful</returns>
		public bool Add(string[] astrUrlDBL)
		{
			// Each string is wrapped in a new entry. Duplicates are skipped silently.
			try
			{
				// Create new IMailUrlDBL objects with names defined in the string collection 
				// passed in and add them to the rest.
				foreach (string strUrlDBL in astrUrlDBL)
					_AddUrlDBLEntry(new IMailUrlDBL(strUrlDBL));
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Add one url domain blacklist entry.
		/// </summary>
		/// <param name="urlDBL">IMailUrlDBL</param>
		/// <returns>True if successful</returns>
		public bool Add(IMailUrlDBL urlDBL)
		{
			return _AddUrlDBLEntry(urlDBL);
		}

		/// <summary>
		/// Add multiple url domain blacklist entries with array of IMailUrlDBL.
		/// </summary>
		/// <param name="aUrlDBL">IMailUrlDBL[]</param>
		/// <returns>True if successful</returns>
		public bool Add(IMailUrlDBL[] aUrlDBL)
		{
			try
			{
				foreach (IMailUrlDBL UrlDBL in aUrlDBL)
					_AddUrlDBLEntry(UrlDBL);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Remove url domain blacklist entry.
		/// </summary>
		/// <param name="urlDBL">IMailUrlDBL</param>
		/// <returns>True if successful</returns>
		public bool Remove(IMailUrlDBL urlDBL)
		{
			try
			{
				// Removing an entry that is not in the list does nothing.
				m_al.Remove(urlDBL);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Load the URL Domain BlackList.
		/// </summary>
		/// <param name="sr">System.IO.StreamReader</param>
		/// <returns>True if successful</returns>
		public override bool Load(ref StreamReader sr)
		{
			string strLine = string.Empty;
			IMailUrlDBL UrlDBLEntry = null;

			while (sr.EndOfStream == false)
			{
				strLine = sr.ReadLine();
				// Lines are not trimmed and '#' is not treated as a comment. Only a fully empty
				// line is skipped, so a whitespace-only line becomes an entry.
				if (strLine.Length == 0)
					continue;

				try
				{
					UrlDBLEntry = new IMailUrlDBL();
				}
				catch (Exception ex)
				{
					throw ex;
				}

				UrlDBLEntry.Name = strLine;

				_AddUrlDBLEntry(UrlDBLEntry);
			}
			
			return true;
		}


		/// <summary>
		/// Save the URL Domain BlackList.
		/// </summary>
		/// <param name="sw">System.IO.StreamWriter</param>
		/// <returns>True if successful</returns>
		public override bool Save(ref StreamWriter sw)
		{
			IMailUrlDBL urlDBL = null;

			for (int i = 0; i < m_al.Count; i++)
			{
				urlDBL = (IMailUrlDBL)m_al[i];
				if (urlDBL == null)
					continue;

				// One name per line, exactly as stored, so Save and Load round-trip each other.
				sw.WriteLine(urlDBL.Name);
			}
			return true;
		}



		/// <summary>
		/// Called after successful saving of the URL Domain BlackList. Notifies IA API to reload URL Domain BlackList.
		/// </summary>
		/// <returns>True if successful</returns>
		public override bool OnSuccessfulSave()
		{
			StringBuilder strDomain = new StringBuilder(m_strDomainName);
			// Passes the domain name so that only this domain's blacklist is reloaded.
			NotifyUrlDomainBlackList(strDomain);
			return true;
		}


		/// <summary>
		/// Adds an url domain blacklist entry to the collection.
		/// </summary>
		/// <param name="newUrlDBL">IMailUrlDBL</param>
		/// <returns>True if successful</returns>
		private bool _AddUrlDBLEntry(IMailUrlDBL newUrlDBL)
		{
			// Duplicates are detected with Equals. This method always returns true, whether or not
			// the entry was added.
			bool bExists = false;
			foreach (IMailUrlDBL urlDBL in m_al)
			{
				if (urlDBL.Equals(newUrlDBL))
				{
					bExists = true;
					break;
				}
			}
			if (bExists == false)
				m_al.Add(newUrlDBL);
		
			return true;
		}
	}
}
