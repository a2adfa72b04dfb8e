/*
 * Wraps the service named SymcScan: Load binds the service controller to it, Save writes nothing,
 * and the service key is left empty.
 */
using System;
using System.ServiceProcess;

using Microsoft.Win32;

namespace IMailAPI_NET
{ 
	public class AVService : ServiceBase
	{
		public AVService(): base()
		{
			
		}

		protected override void Load()
		{
			
			myController = new ServiceController("SymcScan");


		}

		public override void Save()
		{

		}

		protected override void SetServiceKey()
		{
			this.strServiceKey = String.Empty;
		}
	}
}
