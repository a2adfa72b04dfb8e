/*
 * Maintains a domain's excluded words on the shared collection base under the name exclude-list,
 * parsing and writing them as one word per line on the stream the base supplies. Every addition,
 * including those made while loading, passes through _AddStatExcludeEntry, so an entry that
 * IMailStatExclude.Equals matches to an existing one is not stored twice. Unlike the phrase list,
 * a save triggers no notification.
 */
using System;
using System.IO;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for IMailStatExcludeCollection.
	/// </summary>
	public class IMailStatExcludeCollection : IMailAntiSpamCollectionBase
	{

		public IMailStatExcludeCollection() : base("exclude-list")
		{
		}

		public IMailStatExcludeCollection(string strDomainName) : base("exclude-list", strDomainName)
		{
			// initialize everything.
			this.Load();
		}

		public IMailStatExclude this[int pos]
		{
			get
			{
				// Valid positions are 0 through Count - 1; with three entries, index 3 throws
				// IndexOutOfRangeException.
				if (pos < 0 || pos > m_al.Count - 1)
				{
					throw(new System.IndexOutOfRangeException());
				}

				return (IMailStatExclude) (m_al[pos]);
			}	
		}

		/// <summary>
		/// Each string is wrapped and added; any that report failure are listed, comma-separated,
		/// in a single ApplicationException thrown after the loop, so earlier successes are kept.
		/// </summary>
		public bool Add(string[] astrStatExclude)
		{

			string strError = string.Empty;
			try
			{
				foreach (string line in astrStatExclude)
				{
					if (this._AddStatExcludeEntry(new IMailStatExclude(line)) == false)
					{
						if (strError.Length > 0)
							strError += ", ";
						strError += line;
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

		public bool Add(IMailStatExclude statExclude)
		{
			return this._AddStatExcludeEntry(statExclude);
		}


		public bool Add(IMailStatExclude[] aStatExclude)
		{
			string strError = string.Empty;

			try
			{
				foreach (IMailStatExclude x in aStatExclude)
				{
					if (this._AddStatExcludeEntry(x) == false)
					{
						if (strError.Length > 0)
							strError += ", ";
						strError += x.Word;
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

		public bool Remove(IMailStatExclude statExclude)
		{
			try
			{
				m_al.Remove(statExclude);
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

			IMailStatExclude statExclude = null;

			while (sr.EndOfStream == false)
			{

				// read a line;
				strLine = sr.ReadLine();

				// Empty lines carry no word and are not turned into entries.
				if (strLine.Length != 0)
				{

					try
					{
						statExclude = new IMailStatExclude();
					}
					catch (System.Exception ex)
					{
						throw ex;
					}

					statExclude.Word = strLine;

					this._AddStatExcludeEntry(statExclude);

				}

			}

			return true;
		}

		// this is called from save();
		public override bool Save(ref StreamWriter sw)
		{

			IMailStatExclude x = null;
			for (int i = 0; i < m_al.Count; i++)
			{
				x = (IMailStatExclude) m_al[i];

				if (x != null)
				{
					// Each entry's Word goes on its own line, the same format Load reads back.
					sw.WriteLine(x.Word);
				}
			}

			return true;
		}

		public override bool OnSuccessfulSave()
		{
			// nothing.
			return true;
		}

		private bool _AddStatExcludeEntry(IMailStatExclude newStatExclude)
		{
			// The search is linear, so adding n entries one at a time costs on the order of n
			// squared Equals calls.
			bool bDupe = false;
			try
			{
				foreach (IMailStatExclude x in m_al)
				{
					if (x.Equals(newStatExclude))
					{
						bDupe = true;
						break;
					}
				}

				if (bDupe == false)
				{
					m_al.Add(newStatExclude);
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
