/*
 * Manages the SysLogD service and its IP access list in syslogd.acc under IMailSystem.TopDir. Load
 * binds the service controller and reads the list into an IPAccessFile. Save relies on that
 * object: it writes the list when it has entries and otherwise deletes the file, so an empty list
 * leaves no file.
 */
using System.ServiceProcess;
using Microsoft.Win32;
using System.IO;

namespace IMailAPI_NET
{
	public class SyslogService : ServiceBase
	{
		private IPAccessFile ControlAccess;
		string strControlAccessFile;

		public IPAccessFile ControlAccessClass
		{
			get
			{
				return ControlAccess;
			}
			set
			{
				ControlAccess = value;
			}
		}

		protected override void Load()
		{
			myController = new ServiceController("SysLogD");

			strControlAccessFile = IMailSystem.TopDir + @"\syslogd.acc";
  
			ControlAccess = new IPAccessFile(strControlAccessFile);
		}

		public override void Save()
		{
			if(ControlAccess.Count > 0)
			{
				ControlAccess.Save();
			}
			else
			{
				if(File.Exists(strControlAccessFile))
					File.Delete(strControlAccessFile);
			}
		}

		protected override void SetServiceKey()
		{
			strServiceKey = strBaseRegKey + "SYSLOGD";
		}


	}
}
