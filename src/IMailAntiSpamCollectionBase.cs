using System;
using System.IO;
using System.Collections;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Class for Anti-Spam Black List and White List.
	/// </summary>
	public abstract class IMailAntiSpamCollectionBase : MarshalByRefObject, IEnumerable
	{
		/// <summary>
		/// Base file name of the list.
		/// </summary>
		protected string m_strBase;

		/// <summary>
		/// Domain name the list belongs to.
		/// </summary>
		protected string m_strDomainName;

		/// <summary>
		/// Constructor with parameter to initialize its base file name.
		/// </summary>
		/// <param name="strBase">Base filename</param>
		public IMailAntiSpamCollectionBase(string strBase)
		{
			m_strBase = strBase;
			m_strDomainName = string.Empty;
		}

		/// <summary>
		/// Constructor with parameter to initialize its base file name and domain name.
		/// </summary>
		/// <param name="strBase">Base filename</param>
		/// <param name="strDomainName">Domain Name</param>
		public IMailAntiSpamCollectionBase(string strBase, string strDomainName)
		{
			m_strBase = strBase;
			m_strDomainName = strDomainName;
		}

		/// <summary>
		/// Abstract method for child classes to add setting parameter when loading filename.
		/// </summary>
		/// <param name="sr">input stream</param>
		public abstract bool Load(ref StreamReader sr);

		/// <summary>
		/// Abstract method for child classes to add setting parameter when saving filename.
		/// </summary>
		/// <param name="sw">output stream</param>
		public abstract bool Save(ref StreamWriter sw);

		/// <summary>
		/// Abstract method for child classes to apply change.
		/// </summary>
		public abstract bool OnSuccessfulSave();

		/// <summary>
		/// Filename representation of its base name.
		/// </summary>
		protected string m_strFilePath = string.Empty;

		/// <summary>
		/// ArrayList to hold strings
		/// </summary>
		protected ArrayList m_al = new ArrayList();

		/// <summary>
		/// Return the count of list.
		/// </summary>
		public int Count
		{
			get
			{
				return m_al.Count;
			}
		}

		/// <summary>
		/// Remove all data from list in memory.
		/// </summary>
		public bool Clear()
		{
			try
			{
				m_al.RemoveRange(0, m_al.Count);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return true;
		}

		/// <summary>
		/// Return the actual file path used by list.
		/// </summary>
		public string FilePath
		{
			get
			{
				return m_strFilePath;
			}
		}

		/// <summary>
		/// Get or Set the domain name used by list.
		/// </summary>
		public string DomainName
		{
			set
			{
				m_strDomainName = value;
			}

			get
			{
				return m_strDomainName;
			}
		}

		/// <summary>
		/// Load data from file into list.
		/// </summary>
		public bool Load()
		{
			//First attempt to find the file path
			if (m_strDomainName.Length == 0)
				throw new IMailAppException(ErrorCode.NoDomainInContext);

			// The list file lives at <TopDir>\<base>.txt, where TopDir comes from the domain key;
			// a missing TopDir raises error 5.
			string strDomainKey = @"HKEY_LOCAL_MACHINE\Software\Priveren\IMail\Domains\" + m_strDomainName;

			string strTopDir = string.Empty;
			try
			{
				strTopDir = (string)Registry.GetValue(strDomainKey, "TopDir", string.Empty);
			}
			catch (Exception)
			{
			}
			if (strTopDir == null || strTopDir.Length == 0)
			{
				throw new IMailAppException(ErrorCode.NoTopDir);
			}
			if (m_strBase.Length == 0)
				throw new IMailAppException(ErrorCode.NoBase);

			string strFilePath = strTopDir + "\\" + m_strBase + ".txt";

			// The named mutex is shared across processes on the same machine, so every reader and
			// writer of this domain's list is serialized by the key "<domain>-<base>".
			string strMutexName = m_strDomainName + "-" + m_strBase;
			m_strFilePath = strFilePath;

			Mutex mut = new Mutex(false, strMutexName);
			// WaitOne has no timeout, so this call waits for as long as another holder keeps the
			// mutex.
			mut.WaitOne();

			StreamReader sr = null;
			try
			{
				sr = new StreamReader(strFilePath);
				// A missing file is not an error: the list stays as it was in memory and Load
				// still returns true. Loading does not clear m_al first, so the subclass decides
				// whether entries are replaced or appended.
				Load(ref sr);
			}
			catch (FileNotFoundException)
			{
			}
			catch
			{
				throw;
			}
			finally
			{
				if (sr != null)
					sr.Close();

				// The mutex is released and closed in finally, so a failing subclass Load cannot
				// leave it held.
				mut.ReleaseMutex();
				mut.Close();
			}

			return true;
		}

		/// <summary>
		/// Save data from memory into file.
		/// The file is located in the top directory of the domain taken from the registry.
		/// </summary>
		public bool Save()
		{
			if (m_strDomainName.Length == 0)
				throw new IMailAppException(ErrorCode.NoDomainInContext);

			string strDomainKey = @"HKEY_LOCAL_MACHINE\Software\Priveren\IMail\Domains\" + m_strDomainName;

			string strTopDir = string.Empty;
			try
			{
				strTopDir = (string)Registry.GetValue(strDomainKey, "TopDir", string.Empty);
			}
			catch (Exception)
			{
			}
			if (strTopDir == null || strTopDir.Length == 0)
			{
				throw new IMailAppException(ErrorCode.NoTopDir);
			}
			if (m_strBase.Length == 0)
				throw new IMailAppException(ErrorCode.NoBase);

			m_strFilePath = strTopDir + "\\" + m_strBase + ".txt";
			string strMutexName = m_strDomainName + "-" + m_strBase;

			Mutex mut = new Mutex(false, strMutexName);
			mut.WaitOne();

			StreamWriter sw = null;
			try
			{
				// StreamWriter overwrites the whole file, so the saved list is exactly what the
				// subclass writes.
				sw = new StreamWriter(m_strFilePath);
				Save(ref sw);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (sw != null)
					sw.Close();

				mut.ReleaseMutex();
				mut.Close();
			}

			// The change notice runs only after the file has been closed and the mutex released.
			return OnSuccessfulSave();
		}

		/// <summary>
		/// Return the enumerator of data list containing strings.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_al.GetEnumerator();
		}
	}
}
