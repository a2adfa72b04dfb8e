namespace IMailAPI_NET
{
	/// <summary>
	/// Overrides the callbacks for Service.cs so that
	/// they are specific to the mail server.
	/// </summary>
	public class IIMService:ServiceBase
	{
		/// <summary>
		/// Overrides the callback that loads the service
		/// so that it is set to the proper Mail
		/// Service Name.
		/// </summary>
		protected override void Load()
		{
			// The controller is tied to the Windows service named "IMServer".
			myController = new System.ServiceProcess.ServiceController("IMServer");
		}
		/// <summary>
		/// Overrides the callback that saves the service
		/// properties and data so that it returns without
		/// saving the Service because there is no need
		/// for that here.
		/// </summary>
		public override void Save()
		{
			// Nothing is saved; the service properties are left unchanged.
		}
		/// <summary>
		/// Overrides the callback that sets the service
		/// key so that it is left empty because this
		/// service has none.
		/// </summary>
		protected override void SetServiceKey()
		{
			// This service has no service key, so it is set to empty.
			strServiceKey = string.Empty;
		}

	}
}
