/*
 * Keeps one mail domain's SPF handling settings in memory and moves them to and from the Windows
 * registry under HKEY_LOCAL_MACHINE. Besides an enable flag, a timeout and a try count, each of
 * the seven SPFResult values has its own action number, action data string, prefix-enabled flag
 * and prefix string. The get and set methods pick the field for a result through a switch, and any
 * number that is not a defined result throws InvalidSPFResult. Callers construct it with a domain
 * name, call Load to fill the fields from the domain key and its seven per-result subkeys, change
 * values, then call Save; changes stay in the object until Save. Deriving from MarshalByRefObject
 * lets remoting clients work on one instance by reference instead of on copies.
 */
using System;
using System.ServiceProcess;
using System.Runtime.Remoting;
using System.DirectoryServices;
using System.Threading;

namespace IMailAPI_NET
{
	//*******************************************************
	// CLASS SPF
	//*******************************************************

	public class IMailSPF : MarshalByRefObject
	{
		/// <summary>
		/// Results are passed around as plain ints with these implicit values, FAIL = 0 through
		/// PASS = 6, so every accessor accepts only 0 to 6 and throws InvalidSPFResult for anything
		/// else.
		/// </summary>
		public enum SPFResult { FAIL, SOFTFAIL, ERROR, TEMPERROR, NEUTRAL, NONE, PASS };
		/// <summary>
		/// Actions are also stored as ints, NONE = 0 up to MOVE = 4; nothing in this class checks
		/// that a stored action number lies in that range.
		/// </summary>
		public enum SPFAction { NONE, DELETE, FORWARD, INSERT, MOVE };

		/// <summary>
		/// These four start at 0, which is SPFAction.NONE, and keep that value unless setAction or
		/// Load changes them.
		/// </summary>
		private int m_lNoneAction;
		private int m_lNeutralAction;
		private int m_lPassAction;
		private int m_lTempErrorAction;

		/// <summary>
		/// Each flag starts false; Load reads it from the subkey's Prefix value, where a missing
		/// value counts as 0 and so gives false.
		/// </summary>
		private bool m_bNonePrefix;
		private bool m_bNeutralPrefix;
		private bool m_bPassPrefix;
		private bool m_bFailPrefix;
		private bool m_bSoftFailPrefix;
		private bool m_bErrorPrefix;
		private bool m_bTempErrorPrefix;

		/// <summary>
		/// True only until Load runs: Load reads EnableSPF with a fallback of 0, so a domain key
		/// without that value loads as disabled.
		/// </summary>
		private bool m_bEnable = true;

		/// <summary>
		/// Same numbers Load falls back to when SPFTimeout or SPFTryCount is missing or not stored
		/// as an int.
		/// </summary>
		private int m_lTimeout = 30000;
		private int m_lTryCount = 10;
		/// <summary>
		/// Fail, SoftFail and Error start as INSERT (3), the same fallback Load uses for those
		/// three, unlike the other four results, which fall back to NONE.
		/// </summary>
		private int m_lFailAction = (int)SPFAction.INSERT;
		private int m_lSoftFailAction = (int)SPFAction.INSERT;
		private int m_lErrorAction = (int)SPFAction.INSERT;

		/// <summary>
		/// Forms the last part of every registry path that Load and Save build. A null or empty
		/// name adds nothing to the path, so both methods would then address the parent Domains key
		/// itself.
		/// </summary>
		private string m_strDomainName = String.Empty;

		/// <summary>
		/// Action data per result. These stay empty until set, and Load resets one to empty when
		/// its ActionData value is missing.
		/// </summary>
		private string m_strNoneData = String.Empty;
		private string m_strNeutralData = String.Empty;
		private string m_strPassData = String.Empty;
		private string m_strFailData = String.Empty;
		private string m_strSoftFailData = String.Empty;
		private string m_strErrorData = String.Empty;
		private string m_strTempErrorData = String.Empty;

		/// <summary>
		/// An empty prefix string makes getPrefix return a built-in default header name instead.
		/// After Load, none of these seven is empty, because Load puts in the default whenever the
		/// stored PrefixData is empty or absent.
		/// </summary>
		private string m_strNonePrefix = String.Empty;
		private string m_strNeutralPrefix = String.Empty;
		private string m_strPassPrefix = String.Empty;
		private string m_strFailPrefix = String.Empty;
		private string m_strSoftFailPrefix = String.Empty;
		private string m_strErrorPrefix = String.Empty;
		private string m_strTempErrorPrefix = String.Empty;


		//-------------------------------------------------------
		// SPF
		//-------------------------------------------------------

		public IMailSPF( string strDomainName )
		{
			// Only stores the name; no registry access happens until Load or Save is called.
			m_strDomainName = strDomainName;
		}

		//-------------------------------------------------------
		// IMailSPF::Enable
		//-------------------------------------------------------

		public bool Enable
		{
			get
			{
				return m_bEnable;
			}
			set
			{
				m_bEnable = value;
			}
		}

		//-------------------------------------------------------
		// IMailSPF::Timeout
		//-------------------------------------------------------

		public int Timeout
		{
			// No range check: any int, zero or negative included, is kept and later written by
			// Save as is.
			get
			{
				return m_lTimeout;
			}
			set
			{
				m_lTimeout = value;
			}
		}

		//-------------------------------------------------------
		// IMailSPF::TryCount
		//-------------------------------------------------------

		public int TryCount
		{
			// Like Timeout, stored and saved without any check on the value.
			get
			{
				return m_lTryCount;
			}
			set
			{
				m_lTryCount = value;
			}
		}

		//-------------------------------------------------------
		// IMailSPF::getAction
		//-------------------------------------------------------

		public int getAction( int lResult )
		{
			// Maps the result number to its action field. For example, getAction(0) is FAIL and
			// returns m_lFailAction, which is 3 (INSERT) until something changes it.
			switch( lResult )
			{
				case (int)SPFResult.NONE:
				{
					return m_lNoneAction;
				}
				case (int)SPFResult.NEUTRAL:
				{
					return m_lNeutralAction;
				}
				case (int)SPFResult.PASS:
				{
					return m_lPassAction;
				}
				case (int)SPFResult.FAIL:
				{
					return m_lFailAction;
				}
				case (int)SPFResult.SOFTFAIL:
				{
					return m_lSoftFailAction;
				}
				case (int)SPFResult.ERROR:
				{
					return m_lErrorAction;
				}
				case (int)SPFResult.TEMPERROR:
				{
					return m_lTempErrorAction;
				}
				
			}

			// Reached only when no case matched, e.g. getAction(7) or getAction(-1).
			throw new IMailAppException( ErrorCode.InvalidSPFResult );
		}

		//-------------------------------------------------------
		// IMailSPF::setAction
		//-------------------------------------------------------

		public bool setAction( int lResult, int lAction )
		{
			// Only lResult is checked; lAction is stored unchanged, so setAction(6, 9) sets the
			// PASS action to 9 without complaint.
			switch( lResult )
			{
				case (int)SPFResult.NONE:
				{
					m_lNoneAction = lAction;
					break;
				}
				case (int)SPFResult.NEUTRAL:
				{
					m_lNeutralAction = lAction;
					break;
				}
				case (int)SPFResult.PASS:
				{
					m_lPassAction = lAction;
					break;
				}
				case (int)SPFResult.FAIL:
				{
					m_lFailAction = lAction;
					break;
				}
				case (int)SPFResult.SOFTFAIL:
				{
					m_lSoftFailAction = lAction;
					break;
				}
				case (int)SPFResult.ERROR:
				{
					m_lErrorAction = lAction;
					break;
				}
				case (int)SPFResult.TEMPERROR:
				{
					m_lTempErrorAction = lAction;
					break;
				}
				default:
				{
					throw new IMailAppException( ErrorCode.InvalidSPFResult );
				}
			}

			// Never returns false: either the field is set or the switch throws. The change stays
			// in memory until Save writes it.
			return true;
		}

		//-------------------------------------------------------
		// IMailSPF::getData
		//-------------------------------------------------------

		public string getData( int lResult )
		{
			// Returns the raw stored string with no fallback; an unset or unread result gives an
			// empty string.
			switch( lResult )
			{
				case (int)SPFResult.NONE:
				{
					return m_strNoneData;
				}
				case (int)SPFResult.NEUTRAL:
				{
					return m_strNeutralData;
				}
				case (int)SPFResult.PASS:
				{
					return m_strPassData;
				}
				case (int)SPFResult.FAIL:
				{
					return m_strFailData;
				}
				case (int)SPFResult.SOFTFAIL:
				{
					return m_strSoftFailData;
				}
				case (int)SPFResult.ERROR:
				{
					return m_strErrorData;
				}
				case (int)SPFResult.TEMPERROR:
				{
					return m_strTempErrorData;
				}
			}

			throw new IMailAppException( ErrorCode.InvalidSPFResult );
		}

		//-------------------------------------------------------
		// IMailSPF::setData
		//-------------------------------------------------------

		public bool setData( int lResult, string strData )
		{
			// Stores the string as given. A null kept here makes Save's SetValue call for
			// ActionData throw, so Save would return false at that result's section.
			switch( lResult )
			{
				case (int)SPFResult.NONE:
				{
					m_strNoneData = strData;
					break;
				}
				case (int)SPFResult.NEUTRAL:
				{
					m_strNeutralData = strData;
					break;
				}
				case (int)SPFResult.PASS:
				{
					m_strPassData = strData;
					break;
				}
				case (int)SPFResult.FAIL:
				{
					m_strFailData = strData;
					break;
				}
				case (int)SPFResult.SOFTFAIL:
				{
					m_strSoftFailData = strData;
					break;
				}
				case (int)SPFResult.ERROR:
				{
					m_strErrorData = strData;
					break;
				}
				case (int)SPFResult.TEMPERROR:
				{
					m_strTempErrorData = strData;
					break;
				}
				default:
				{
					throw new IMailAppException( ErrorCode.InvalidSPFResult );
				}
			}

			return true;
		}

		//-------------------------------------------------------
		// IMailSPF::getPrefixEnabled
		//-------------------------------------------------------

		public bool getPrefixEnabled( int lResult )
		{
			// Reports whether the prefix is switched on for a result; this does not depend on the
			// prefix text returned by getPrefix.
			switch( lResult )
			{
				case (int)SPFResult.NONE:
				{
					return m_bNonePrefix;
				}
				case (int)SPFResult.NEUTRAL:
				{
					return m_bNeutralPrefix;
				}
				case (int)SPFResult.PASS:
				{
					return m_bPassPrefix;
				}
				case (int)SPFResult.FAIL:
				{
					return m_bFailPrefix;
				}
				case (int)SPFResult.SOFTFAIL:
				{
					return m_bSoftFailPrefix;
				}
				case (int)SPFResult.ERROR:
				{
					return m_bErrorPrefix;
				}
				case (int)SPFResult.TEMPERROR:
				{
					return m_bTempErrorPrefix;
				}
			}

			throw new IMailAppException( ErrorCode.InvalidSPFResult );
		}

		//-------------------------------------------------------
		// IMailSPF::setPrefixEnabled
		//-------------------------------------------------------

		public bool setPrefixEnabled( int lResult, bool bPrefixEnabled )
		{
			// Sets only the on/off flag; the text itself is managed separately through setPrefix.
			switch( lResult )
			{
				case (int)SPFResult.NONE:
				{
					m_bNonePrefix = bPrefixEnabled;
					break;
				}
				case (int)SPFResult.NEUTRAL:
				{
					m_bNeutralPrefix = bPrefixEnabled;
					break;
				}
				case (int)SPFResult.PASS:
				{
					m_bPassPrefix = bPrefixEnabled;
					break;
				}
				case (int)SPFResult.FAIL:
				{
					m_bFailPrefix = bPrefixEnabled;
					break;
				}
				case (int)SPFResult.SOFTFAIL:
				{
					m_bSoftFailPrefix = bPrefixEnabled;
					break;
				}
				case (int)SPFResult.ERROR:
				{
					m_bErrorPrefix = bPrefixEnabled;
					break;
				}
				case (int)SPFResult.TEMPERROR:
				{
					m_bTempErrorPrefix = bPrefixEnabled;
					break;
				}
				default:
				{
					throw new IMailAppException( ErrorCode.InvalidSPFResult );
				}
			}

			return true;
		}

		//-------------------------------------------------------
		// IMailSPF::getPrefix
		//-------------------------------------------------------

		public string getPrefix( int lResult )
		{
			// Returns the stored prefix, or a fixed default name when it is empty. For example,
			// after setPrefix(5, "") a call to getPrefix(5) returns the default name for NONE
			// rather than an empty string.
			switch( lResult )
			{
				case (int)SPFResult.NONE:
				{
					if( m_strNonePrefix.Length > 0 )
						return m_strNonePrefix;
					else
						return "X-IMail-SPAM-SPF-None";
				}
				case (int)SPFResult.NEUTRAL:
				{
					if( m_strNeutralPrefix.Length > 0 )
						return m_strNeutralPrefix;
					else
						return "X-IMail-SPAM-SPF-Neutral";
				}
				case (int)SPFResult.PASS:
				{
					if( m_strPassPrefix.Length > 0 )
						return m_strPassPrefix;
					else
						return "X-IMail-SPAM-SPF-Pass";
				}
				case (int)SPFResult.FAIL:
				{
					if( m_strFailPrefix.Length > 0 )
						return m_strFailPrefix;
					else
						return "X-IMail-SPAM-SPF-Fail";
				}
				case (int)SPFResult.SOFTFAIL:
				{
					if( m_strSoftFailPrefix.Length > 0 )
						return m_strSoftFailPrefix;
					else
						return "X-IMail-SPAM-SPF-Softfail";
				}
				case (int)SPFResult.ERROR:
				{
					if( m_strErrorPrefix.Length > 0 )
						return m_strErrorPrefix;
					else
						return "X-IMail-SPAM-SPF-Error";
				}
				case (int)SPFResult.TEMPERROR:
				{
					if( m_strTempErrorPrefix.Length > 0 )
						return m_strTempErrorPrefix;
					else
						return "X-IMail-SPAM-SPF-TempError";
				}
			}

			throw new IMailAppException( ErrorCode.InvalidSPFResult );
		}

		//-------------------------------------------------------
		// IMailSPF::setPrefix
		//-------------------------------------------------------

		public bool setPrefix( int lResult, string strPrefix )
		{
			// Stores the string as given. An empty string makes getPrefix fall back to the default
			// name. A null makes getPrefix throw NullReferenceException on its Length check.
			switch( lResult )
			{
				case (int)SPFResult.NONE:
				{
					m_strNonePrefix = strPrefix;
					break;
				}
				case (int)SPFResult.NEUTRAL:
				{
					m_strNeutralPrefix = strPrefix;
					break;
				}
				case (int)SPFResult.PASS:
				{
					m_strPassPrefix = strPrefix;
					break;
				}
				case (int)SPFResult.FAIL:
				{
					m_strFailPrefix = strPrefix;
					break;
				}
				case (int)SPFResult.SOFTFAIL:
				{
					m_strSoftFailPrefix = strPrefix;
					break;
				}
				case (int)SPFResult.ERROR:
				{
					m_strErrorPrefix = strPrefix;
					break;
				}
				case (int)SPFResult.TEMPERROR:
				{
					m_strTempErrorPrefix = strPrefix;
					break;
				}
				default:
				{
					throw new IMailAppException( ErrorCode.InvalidSPFResult );
				}
			}

			return true;
		}

		//-------------------------------------------------------
		// IMailSPF::Load
		//-------------------------------------------------------

		public bool Load()
		{
			// Reads the domain key first, then one optional subkey for each result. A section
			// applied before a later failure stays applied.
			Microsoft.Win32.RegistryKey pKey = null;
			string strSubKey;


			//
			// read basic settings
			//

			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName;
				// Opened read-only; an exception while opening ends Load with false before any
				// field changes.
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			// The domain key must exist; if it does not, Load returns false and every field keeps
			// its current value.
			if( pKey == null )
				return false;

			try
			{
				// Whatever is stored goes through Convert.ToBoolean, so 0 is false and any other
				// number is true. A value that cannot be converted lands in the catch and also
				// gives false.
				m_bEnable = Convert.ToBoolean(pKey.GetValue( "EnableSPF", 0 ));
			}
			catch( Exception )
			{
				m_bEnable = false;
			}

			try
			{
				// The cast unboxes the stored object, so a value of another registry type (a
				// string, say) throws InvalidCastException and the catch falls back to 30000.
				m_lTimeout = (int)pKey.GetValue( "SPFTimeout", 30000 );
			}
			catch( Exception )
			{
				m_lTimeout = 30000;
			}

			try
			{
				m_lTryCount = (int)pKey.GetValue( "SPFTryCount", 10);
			}
			catch( Exception )
			{
				m_lTryCount = 10;
			}


			// The domain key is closed before any subkey is opened; pKey is then reused for each
			// subkey.
			pKey.Close();


			//
			// SPF None settings
			//

			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFNone";
				// The per-result subkeys are optional, but an exception while opening one still
				// makes Load return false, leaving the sections read before it applied.
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();
				return false;
			}

			// When the subkey is absent, the action, flag and data fields keep their current
			// values and only the prefix string is reset to its default.
			if( pKey != null )
			{
				try
				{
					// Missing or unreadable values end as NONE (0) for this result.
					m_lNoneAction = (int)pKey.GetValue( "Action", SPFAction.NONE );
				}
				catch( Exception )
				{
					m_lNoneAction = (int)SPFAction.NONE;
				}

				try
				{
					m_bNonePrefix = Convert.ToBoolean(pKey.GetValue( "Prefix", 0 ));
				}
				catch( Exception )
				{
					m_bNonePrefix = false;
				}

				try
				{
					// A missing ActionData gives null from GetValue, so ToString throws
					// NullReferenceException and the catch sets the data to an empty string.
					m_strNoneData = pKey.GetValue( "ActionData" ).ToString();
				}
				catch( Exception )
				{
					m_strNoneData = String.Empty;
				}

				try
				{
					m_strNonePrefix = pKey.GetValue( "PrefixData" ).ToString();
				}
				catch( Exception )
				{
					m_strNonePrefix = String.Empty;
				}

				// Guarantees a non-empty prefix after Load, so Save writes the default name back
				// even if the registry held none.
				if( m_strNonePrefix.Length == 0 )
					m_strNonePrefix = "X-IMail-SPAM-SPF-None";

				pKey.Close();
				// Cleared so that the catch around the next subkey open never sees this
				// already-closed key.
				pKey = null;
			}
			else
			{
				m_strNonePrefix = "X-IMail-SPAM-SPF-None";
			}


			//
			// SPF Neutral settings
			//

			try
			{
				// Same pattern as NONE: optional subkey, action fallback NONE, prefix defaulted
				// when empty.
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFNeutral";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			if( pKey != null )
			{
				try
				{
					m_lNeutralAction = (int)pKey.GetValue( "Action", SPFAction.NONE );
				}
				catch( Exception )
				{
					m_lNeutralAction = (int)SPFAction.NONE;
				}

				try
				{
					m_bNeutralPrefix = Convert.ToBoolean(pKey.GetValue( "Prefix", 0 ));
				}
				catch( Exception )
				{
					m_bNeutralPrefix = false;
				}

				try
				{
					m_strNeutralData = pKey.GetValue( "ActionData" ).ToString();
				}
				catch( Exception )
				{
					m_strNeutralData = String.Empty;
				}

				try
				{
					m_strNeutralPrefix = pKey.GetValue( "PrefixData" ).ToString();
				}
				catch( Exception )
				{
					m_strNeutralPrefix = String.Empty;
				}

				if( m_strNeutralPrefix.Length == 0 )
					m_strNeutralPrefix = "X-IMail-SPAM-SPF-Neutral";

				pKey.Close();
				pKey = null;
			}
			else
			{
				m_strNeutralPrefix = "X-IMail-SPAM-SPF-Neutral";
			}


			//
			// SPF Pass settings
			//
		
			try
			{
				// Same pattern as NONE; a missing Pass action also falls back to NONE.
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFPass";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
	
			}

			if( pKey != null )
			{
				try
				{
					m_lPassAction = (int)pKey.GetValue( "Action", SPFAction.NONE );
				}
				catch( Exception )
				{
					m_lPassAction = (int)SPFAction.NONE;
				}

				try
				{
					m_bPassPrefix = Convert.ToBoolean(pKey.GetValue( "Prefix", 0 ));
				}
				catch( Exception )
				{
					m_bPassPrefix = false;
				}

				try
				{
					m_strPassData = pKey.GetValue( "ActionData" ).ToString();
				}
				catch( Exception )
				{
					m_strPassData = String.Empty;
				}

				try
				{
					m_strPassPrefix = pKey.GetValue( "PrefixData" ).ToString();
				}
				catch( Exception )
				{
					m_strPassPrefix = String.Empty;
				}

				if( m_strPassPrefix.Length == 0 )
					m_strPassPrefix = "X-IMail-SPAM-SPF-Pass";

				pKey.Close();
				pKey = null;
			}
			else
			{
				m_strPassPrefix = "X-IMail-SPAM-SPF-Pass";
			}


			//
			// SPF Fail settings
			//
		
			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFFail";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();
				return false;
			}

			if( pKey != null )
			{
				try
				{
					// Unlike NONE, NEUTRAL and PASS, a missing Fail action falls back to INSERT
					// (3), matching the field initializer.
					m_lFailAction = (int)pKey.GetValue( "Action", SPFAction.INSERT );
				}
				catch( Exception )
				{
					m_lFailAction = (int)SPFAction.INSERT;
				}

				try
				{
					m_bFailPrefix = Convert.ToBoolean(pKey.GetValue( "Prefix", 0 ));
				}
				catch( Exception )
				{
					m_bFailPrefix = false;
				}

				try
				{
					m_strFailData = pKey.GetValue( "ActionData" ).ToString();
				}
				catch( Exception )
				{
					m_strFailData = String.Empty;
				}

				try
				{
					m_strFailPrefix = pKey.GetValue( "PrefixData" ).ToString();
				}
				catch( Exception )
				{
					m_strFailPrefix = String.Empty;
				}

				if( m_strFailPrefix.Length == 0 )
					m_strFailPrefix = "X-IMail-SPAM-SPF-Fail";

				pKey.Close();
				pKey = null;
			}
			else
			{
				m_strFailPrefix = "X-IMail-SPAM-SPF-Fail";
			}


			//
			// SPF SoftFail settings
			//
		
			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFSoftFail";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();
				return false;
			}

			if( pKey != null )
			{
				try
				{
					// SoftFail also falls back to INSERT when its Action value is missing or
					// unreadable.
					m_lSoftFailAction = (int)pKey.GetValue( "Action", SPFAction.INSERT );
				}
				catch( Exception )
				{
					m_lSoftFailAction = (int)SPFAction.INSERT;
				}

				try
				{
					m_bSoftFailPrefix = Convert.ToBoolean(pKey.GetValue( "Prefix", 0 ));
				}
				catch( Exception )
				{
					m_bSoftFailPrefix = false;
				}

				try
				{
					m_strSoftFailData = pKey.GetValue( "ActionData" ).ToString();
				}
				catch( Exception )
				{
					m_strSoftFailData = String.Empty;
				}

				try
				{
					m_strSoftFailPrefix = pKey.GetValue( "PrefixData" ).ToString();
				}
				catch( Exception )
				{
					m_strSoftFailPrefix = String.Empty;
				}

				if( m_strSoftFailPrefix.Length == 0 )
					m_strSoftFailPrefix = "X-IMail-SPAM-SPF-SoftFail";

				pKey.Close();
				pKey = null;
			}
			else
			{
				m_strSoftFailPrefix = "X-IMail-SPAM-SPF-SoftFail";
			}


			//
			// SPF Error settings
			//
		
			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFError";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();
				return false;
			}

			if( pKey != null )
			{
				try
				{
					// Error falls back to INSERT as well, the third and last result that does so.
					m_lErrorAction = (int)pKey.GetValue( "Action", SPFAction.INSERT );
				}
				catch( Exception )
				{
					m_lErrorAction = (int)SPFAction.INSERT;
				}

				try
				{
					m_bErrorPrefix = Convert.ToBoolean(pKey.GetValue( "Prefix", 0 ));
				}
				catch( Exception )
				{
					m_bErrorPrefix = false;
				}

				try
				{
					m_strErrorData = pKey.GetValue( "ActionData" ).ToString();
				}
				catch( Exception )
				{
					m_strErrorData = String.Empty;
				}

				try
				{
					m_strErrorPrefix = pKey.GetValue( "PrefixData" ).ToString();
				}
				catch( Exception )
				{
					m_strErrorPrefix = String.Empty;
				}

				if( m_strErrorPrefix.Length == 0 )
					m_strErrorPrefix = "X-IMail-SPAM-SPF-Error";

				pKey.Close();
				pKey = null;
			}
			else
			{
				m_strErrorPrefix = "X-IMail-SPAM-SPF-Error";
			}


			//
			// SPF TempError settings
			//
		
			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFTempError";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();
				return false;
			}

			if( pKey != null )
			{
				try
				{
					// TempError falls back to NONE (0), the same value its field starts with.
					m_lTempErrorAction = (int)pKey.GetValue( "Action", SPFAction.NONE );
				}
				catch( Exception )
				{
					m_lTempErrorAction = (int)SPFAction.NONE;
				}

				try
				{
					m_bTempErrorPrefix = Convert.ToBoolean(pKey.GetValue( "Prefix", 0 ));
				}
				catch( Exception )
				{
					m_bTempErrorPrefix = false;
				}

				try
				{
					m_strTempErrorData = pKey.GetValue( "ActionData" ).ToString();
				}
				catch( Exception )
				{
					m_strTempErrorData = String.Empty;
				}

				try
				{
					m_strTempErrorPrefix = pKey.GetValue( "PrefixData" ).ToString();
				}
				catch( Exception )
				{
					m_strTempErrorPrefix = String.Empty;
				}

				if( m_strTempErrorPrefix.Length == 0 )
					m_strTempErrorPrefix = "X-IMail-SPAM-SPF-TempError";

				pKey.Close();
				pKey = null;
			}
			else
			{
				m_strTempErrorPrefix = "X-IMail-SPAM-SPF-TempError";
			}

			// True even when some or all of the per-result subkeys were absent; only a missing
			// domain key or an exception while opening a key gives false.
			return true;
		}

		//-------------------------------------------------------
		// IMailSPF::Save
		//-------------------------------------------------------

		public bool Save()
		{
			// Writes the domain values first, then the seven subkeys in the order NONE, NEUTRAL,
			// PASS, FAIL, SOFTFAIL, ERROR, TEMPERROR. Save stops at the first failure, so any
			// sections written before it stay in the registry.
			Microsoft.Win32.RegistryKey pKey = null;
			string strSubKey;


			//
			// write basic settings
			//

			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName;
				// Opened for writing. The domain key must already exist, because Save creates only
				// the per-result subkeys and returns false here when the domain key is absent.
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey, true );
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			if( pKey == null )
				return false;

			try
			{
				// The bool is written as a DWORD number, the form Load reads back through
				// Convert.ToBoolean.
				pKey.SetValue( "EnableSPF", m_bEnable, Microsoft.Win32.RegistryValueKind.DWord );
				// An int without an explicit kind is written as a DWORD, which Load's (int) cast
				// can unbox when it reads the value back.
				pKey.SetValue( "SPFTimeout", m_lTimeout );
				pKey.SetValue( "SPFTryCount", m_lTryCount );
			}
			catch( Exception )
			{
				// A failed write closes the key and ends Save with false, before any subkey has
				// been touched.
				pKey.Close();
				return false;
			}

			pKey.Close();
			pKey = null;


			//
			// SPF None settings
			//

			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFNone";
				// Opened writable if present, otherwise created, so a first Save after defaults
				// builds the subkey tree below the domain key.
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey, true );

				if( pKey == null )
				{
					pKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( strSubKey );
				}
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			if( pKey != null )
			{
				try
				{
					// The inner catch turns any write error into false, and the outer finally
					// closes the key before that return leaves the method.
					try
					{
						pKey.SetValue( "Action", m_lNoneAction );
						pKey.SetValue( "ActionData", m_strNoneData );
						// Written as a DWORD so it matches how Load reads the Prefix value.
						pKey.SetValue( "Prefix", m_bNonePrefix, Microsoft.Win32.RegistryValueKind.DWord );
						pKey.SetValue( "PrefixData", m_strNonePrefix );

					}
					catch( Exception )
					{
						return false;
					}
				}
				finally
				{
					pKey.Close();
				}

				// Cleared so that the next section's catch does not try to close this key again.
				pKey = null;
			}


			//
			// SPF Neutral settings
			//

			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFNeutral";
				// Same open-or-create and write pattern as the NONE section, using the NEUTRAL
				// fields.
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey, true );

				if( pKey == null )
				{
					pKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( strSubKey );
				}
			}
			catch( Exception )
			{
				if( pKey != null )
				pKey.Close();
				
				return false;
			}

			if( pKey != null )
			{
				try
				{
					try
					{
						pKey.SetValue( "Action", m_lNeutralAction );
						pKey.SetValue( "ActionData", m_strNeutralData );
						pKey.SetValue( "Prefix", m_bNeutralPrefix, Microsoft.Win32.RegistryValueKind.DWord );
						pKey.SetValue( "PrefixData", m_strNeutralPrefix );

					}
					catch( Exception )
					{
						return false;
					}
				}
				finally
				{
					pKey.Close();
				}
		
				pKey = null;
			}


			//
		    // SPF Pass settings
		    //

			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFPass";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey, true );

				if( pKey == null )
				{
					pKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( strSubKey );
				}
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			if( pKey != null )
			{
				try
				{
					try
					{
						pKey.SetValue( "Action", m_lPassAction );
						pKey.SetValue( "ActionData", m_strPassData );
						pKey.SetValue( "Prefix", m_bPassPrefix, Microsoft.Win32.RegistryValueKind.DWord );
						pKey.SetValue( "PrefixData", m_strPassPrefix );
					}
					catch( Exception )
					{
						return false;
					}
				}
				finally
				{
					pKey.Close();
				}

				pKey = null;
			}


			//
			// SPF Fail settings
			//

		
			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFFail";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey, true );

				if( pKey == null )
				{
					pKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( strSubKey );
				}
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			if( pKey != null )
			{
				try
				{
					try
					{
						pKey.SetValue( "Action", m_lFailAction );
						pKey.SetValue( "ActionData", m_strFailData );
						pKey.SetValue( "Prefix", m_bFailPrefix, Microsoft.Win32.RegistryValueKind.DWord );
						pKey.SetValue( "PrefixData", m_strFailPrefix );
					}
					catch( Exception )
					{
						return false;
					}
				}
				finally
				{
					pKey.Close();
				}

				pKey = null;
			}


			//
			// SPF SoftFail settings
			//

		
			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFSoftFail";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey, true );

				if( pKey == null )
				{
					pKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( strSubKey );
				}
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			if( pKey != null )
			{
				try
				{
					try
					{
						pKey.SetValue( "Action", m_lSoftFailAction );
						pKey.SetValue( "ActionData", m_strSoftFailData );
						pKey.SetValue( "Prefix", m_bSoftFailPrefix, Microsoft.Win32.RegistryValueKind.DWord );
						pKey.SetValue( "PrefixData", m_strSoftFailPrefix );
					}
					catch( Exception )
					{
						return false;
					}
				}
				finally
				{
					pKey.Close();
				}

				pKey = null;
			}


			//
			// SPF Error settings
			//

		
			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFError";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey, true );

				if( pKey == null )
				{
					pKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( strSubKey );
				}
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			if( pKey != null )
			{
				try
				{
					try
					{
						pKey.SetValue( "Action", m_lErrorAction );
						pKey.SetValue( "ActionData", m_strErrorData );
						pKey.SetValue( "Prefix", m_bErrorPrefix, Microsoft.Win32.RegistryValueKind.DWord );
						pKey.SetValue( "PrefixData", m_strErrorPrefix );
					}
					catch( Exception )
					{
						return false;
					}
				}
				finally
				{
					pKey.Close();
				}

				pKey = null;
			}


			//
			// SPF TempError settings
			//

		
			try
			{
				strSubKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName + "\\SPFTempError";
				pKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( strSubKey, true );

				if( pKey == null )
				{
					pKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( strSubKey );
				}
			}
			catch( Exception )
			{
				if( pKey != null )
					pKey.Close();

				return false;
			}

			if( pKey != null )
			{
				try
				{
					try
					{
						pKey.SetValue( "Action", m_lTempErrorAction );
						pKey.SetValue( "ActionData", m_strTempErrorData );
						pKey.SetValue( "Prefix", m_bTempErrorPrefix, Microsoft.Win32.RegistryValueKind.DWord );
						pKey.SetValue( "PrefixData", m_strTempErrorPrefix );
					}
					catch( Exception )
					{
						return false;
					}
				}
				finally
				{
					pKey.Close();
				}

				pKey = null;
			}

			// Reached only after the domain values and all seven subkeys were written without an
			// exception.
			return true;
		}


		//-------------------------------------------------------
		// SPF::DomainName
		//-------------------------------------------------------

		public string DomainName
		{
			// Set-only. Changing it does not reload anything, so the current fields are written
			// under the new domain by the next Save, or replaced by the next Load.
			set
			{
				m_strDomainName = value;
			}
		}
	}
}
