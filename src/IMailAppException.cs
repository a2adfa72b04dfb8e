using System;

namespace IMailAPI_NET
{
	/// <summary>
	/// class IMailAppException inherits ApplicationException to create a new type that
	/// can thrown to invoke main application.
	/// </summary>
	public class IMailAppException : System.ApplicationException
	{
		protected string m_strError;

		/// <summary>
		/// Errors thrown by number; each takes the ErrorCode constant that names it.
		/// </summary>
		public enum Errors
		{
			AppNotInstalled = ErrorCode.NoTopDir,
			ConfigMissing = ErrorCode.NoStarEngineConfig,
			ServiceSettingsFail = ErrorCode.StarEngineConfigErr
		}

		/// <summary>
		/// Constructor of IMailAppException.
		/// </summary>
		/// <param name="nError">Number of error</param>
		public IMailAppException(int nError)
		{
			// The number is shown as four lowercase hex digits, so an error of 5 gives "err0x0005"
			// and 255 gives "err0x00ff".
			m_strError = "err0x" + nError.ToString("x4");
		}

		/// <summary>
		/// Error strings.
		/// </summary>
		public string Error
		{
			get
			{
				return m_strError;
			}
		}
	}
}
