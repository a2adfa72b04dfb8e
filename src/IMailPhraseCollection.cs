/*
 * Keeps the phrase entries for a domain on a shared collection base given the name phrase-list.
 * The overrides read and write one phrase per line through the stream the base class supplies.
 * Every insertion goes through _AddPhraseEntry, which skips an entry that IMailPhrase.Equals
 * matches to one already held. After a save, the domain name is passed to a native export.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for IMailPhraseCollection.
	/// </summary>
	public class IMailPhraseCollection : IMailAntiSpamCollectionBase
	{

		[DllImport("iaspam.dll")]
		private static extern bool NotifyPhraseList(StringBuilder sbHostName);

		public IMailPhraseCollection() : base("phrase-list")
		{
		}

		public IMailPhraseCollection(string strDomainName) : base("phrase-list", strDomainName)
		{
			// initialize everything.
			this.Load();
		}

		public IMailPhrase this[int pos]
		{
			get
			{
				// An empty collection rejects every index, since Count - 1 is then -1.
				if (pos < 0 || pos > m_al.Count - 1)
				{
					throw(new System.IndexOutOfRangeException());
				}

				return (IMailPhrase) (m_al[pos]);
			}	
		}

		/// <summary>
		/// Every phrase is tried before any error is raised; names whose insertion reports false
		/// are joined as "a, b" into one ApplicationException, and the others stay added.
		/// </summary>
		public bool Add(string[] phrases)
		{

			string strError = string.Empty;
			try
			{
				foreach (string phrase in phrases)
				{
					if (this._AddPhraseEntry(new IMailPhrase(phrase)) == false)
					{
						if (strError.Length > 0)
							strError += ", ";
						strError += phrase;
					}
				}
			}
			catch (System.Exception ex)
			{
				throw ex;
			}

			// check if we added them all.
			if (strError.Length > 0)
			{
				throw new System.ApplicationException(strError);
			}

			return true;
		}

		public bool Add(IMailPhrase phrase)
		{
			return this._AddPhraseEntry(phrase);
		}


		public bool Add(IMailPhrase[] phrases)
		{
			string strError = string.Empty;

			try
			{
				foreach (IMailPhrase x in phrases)
				{
					if (this._AddPhraseEntry(x) == false)
					{
						if (strError.Length > 0)
							strError += ", ";
						strError += x.Name;
					}
				}
			}
			catch (System.Exception ex)
			{
				throw ex;
			}

			// check if we added them all.
			if (strError.Length > 0)
			{
				throw new System.ApplicationException(strError);
			}

			return true;
		}

		public bool Remove(IMailPhrase phrase)
		{
			try
			{
				// ArrayList.Remove drops only the first entry that Equals matches and does nothing
				// when none matches; true is returned either way.
				m_al.Remove(phrase);
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			return true;
		}

		// this is called from Load();
		public override bool Load(ref StreamReader sr)
		{
			string strLine = string.Empty;

			IMailPhrase phrase = null;

			while (sr.EndOfStream == false)
			{

				// read a line;
				strLine = sr.ReadLine();

				// Blank lines are skipped; e.g. lines cheap, blank, cheap, offer give two entries
				// when Equals treats the two cheap entries as equal.
				if (strLine.Length != 0)
				{

					try
					{
						phrase = new IMailPhrase();
					}
					catch (System.Exception ex)
					{
						throw ex;
					}

					phrase.Name = strLine;

					this._AddPhraseEntry(phrase);

				}

			}

			return true;
		}

		// this is called from save();
		public override bool Save(ref StreamWriter sw)
		{

			IMailPhrase x = null;
			for (int i = 0; i < m_al.Count; i++)
			{
				x = (IMailPhrase) m_al[i];

				// Null slots are skipped, so they never become blank lines in the file.
				if (x != null)
				{
					sw.WriteLine(x.Name);
				}
			}

			return true;
		}

		public override bool OnSuccessfulSave()
		{
			StringBuilder SBHostName = new StringBuilder(this.m_strDomainName);
			if(SBHostName !=  null)
			{
				NotifyPhraseList(SBHostName);
			}
			return true;
		}

		protected bool _AddPhraseEntry(IMailPhrase phrase)
		{
			try
			{
				// A duplicate is dropped silently and the method still returns true.
				bool bDupe = false;
				foreach (IMailPhrase x in m_al)
				{
					if (x.Equals(phrase))
					{
						bDupe = true;
						break;
					}
				}

				if (bDupe == false)
				{
					m_al.Add(phrase);
				}
			}
			catch (System.Exception ex)
			{
				throw ex;
			}

			return true;
		}

	}
}
