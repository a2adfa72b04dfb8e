/*
 * Builds a list of spool files from IMailSystem.SpoolDir by matching two name patterns in turn,
 * wrapping each file as a SpoolFile and stopping once the list exceeds MaxFiles. Both constructors
 * load at once; a changed cap takes effect only on the next Load.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for SpoolFileCollection.
	/// </summary>
	public class SpoolFileCollection : MarshalByRefObject
	{
		private bool bOverFlow;
		private int nTotalSpoolFiles;
		private int nMaxFiles = 1000;

		private ArrayList array = new ArrayList();

		public SpoolFileCollection()
		{
			this.Load();
		}

		public SpoolFileCollection(int nMaxFiles)
		{
			this.nMaxFiles = nMaxFiles;
			this.Load();
		}

		public void Delete(string strPath)
		{
			for(int i = 0; i < array.Count; i++)
			{
				SpoolFile Spool = (SpoolFile)array[i];
				// Paths are compared case-insensitively, so Q1 and q1 name the same file.
				if(String.Compare(strPath, Spool.FilePath, true) == 0)
				{
					array.RemoveAt(i);
					Spool.Delete();
				}
			}
		}

		public SpoolFile GetSpoolFile(string strPath)
		{
			for(int i = 0; i < array.Count; i++)
			{
				SpoolFile Spool = (SpoolFile)array[i];
				if(String.Compare(strPath, Spool.FilePath, true) == 0)
				{
					return(Spool);
				}
			}
			return null;
		}


		public void Load()
		{
			// Any failure, such as a missing directory, is swallowed, leaving whatever entries
			// were gathered before it.
			try
			{
				array.Clear();
				bOverFlow = false;
				nTotalSpoolFiles = 0;
				string[] saSpoolSearch = new string[2]{"Q*.*", "_*.~*"};
				DirectoryInfo dInfo = new DirectoryInfo(IMailSystem.SpoolDir);

				foreach (string sSearch in saSpoolSearch)
				{
					FileInfo[] fiSpoolFiles = dInfo.GetFiles(sSearch);
					// The count includes every file a pattern matched, not just those added; e.g.
					// with MaxFiles 1000 and 1500 Q files it reads 1500 while the list holds 1001,
					// and the second pattern is never counted.
					nTotalSpoolFiles += fiSpoolFiles.Length;

					foreach (FileInfo finfo in fiSpoolFiles)
					{
						SpoolFile spool = new SpoolFile(finfo.FullName);
						array.Add(spool);
						// A MaxFiles of zero or less removes the cap.
						if(nMaxFiles > 0 && array.Count > nMaxFiles)
						{

							bOverFlow = true;
							break;
						}
					}
					// An overflow ends the search, so the second pattern adds no more files.
					if (bOverFlow)
						break;
				}
			}
			catch 
			{
			}
		}
		public bool OverFlow
		{
			get
			{
				return(bOverFlow);
			}
		}
		public int TotalSpoolFiles
		{
			get
			{
				return(nTotalSpoolFiles);
			}
		}

		public int MaxFiles
		{
			get
			{
				return(nMaxFiles);
			}
			set
			{
				nMaxFiles = value;
			}
		}
		public ArrayList SpoolArray
		{
			get
			{
				return(array);
			}
		}
	}
}
