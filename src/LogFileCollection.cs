/*
 * Lists the .txt and .log files of IMailSystem.LogDir as FileInfo objects sorted by name, ignoring
 * case, and reloads them in the constructor and on Refresh. Remove deletes one listed file by its
 * full path and drops its entry.
 */
using System;
using System.ServiceProcess;
using System.Collections;
using System.IO;

namespace IMailAPI_NET
{
	public class LogFileCollection : System.MarshalByRefObject
	{
		ArrayList array = new ArrayList();

		public ArrayList FileCollection
		{
			get
			{
				return array;
			}
		}

		public LogFileCollection()
		{
			Load();
		}

		private void Load()
		{
			// Any failure, such as a missing directory, is swallowed and leaves whatever was
			// already collected.
			try
			{
				array.Clear();

				string[] strExtensions = new string[] {"*.txt", "*.log"};
				DirectoryInfo di = new DirectoryInfo(IMailSystem.LogDir);
				FileInfo[] fi;

				foreach(string ext in strExtensions)
				{
					fi = di.GetFiles(ext);
					foreach (FileInfo f in fi)
						array.Add(f);
				}
		            
				// sort by name
				array.Sort(new FileNameComparer());
			}
			catch
			{
			}
		}

		public void Remove(string strFile)
		{
			for (int i = 0; i < array.Count; i++)
			{
				FileInfo fi = (FileInfo)array[i];
				
				// Full paths are matched ignoring case, and only the first match is handled; its
				// entry is dropped even if deleting the file failed.
				if (string.Compare(strFile, fi.FullName, true) == 0)
				{
					try
					{
						File.Delete(strFile);
					}
					catch
					{
					}

					array.RemoveAt(i);
					return;
				}
			}
		}

		public void Refresh()
		{
			Load();
		}

		private class FileNameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(((FileInfo)x).Name, ((FileInfo)y).Name, true);
			}
		}
	}
}
