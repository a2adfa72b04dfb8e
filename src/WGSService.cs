/*
 * Binds the service wrapper to a Windows service controller for one named service; saving does
 * nothing and the service key is left empty.
 */
using System.ServiceProcess;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for WGSService.
	/// </summary>
	public class WGSService : ServiceBase
	{
        protected override void Load()
        {
            myController = new ServiceController("WorkGroupShare");
        }

        public override void Save()
		{
				
		}

		protected override void SetServiceKey()
		{
			strServiceKey = string.Empty;
		}
	}
}
