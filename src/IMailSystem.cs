/*
 * Exposes machine-wide mail server settings as static properties that go to the registry on every
 * get and set, with no caching. Every setter writes under the global key, while the product,
 * activation, user-count and trial values are read from the product key above it. When a value is
 * missing, string getters fall back to an empty string and flag getters to false. A value stored
 * with an unexpected type makes the getter's cast throw.
 */
using System;
using System.ServiceProcess;
using System.Text;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Threading;
using System.IO;
using System.DirectoryServices;

namespace IMailAPI_NET
{
    /// <summary>
    /// --------------------------------------------------------------------------
    /// Class Name:		IMailSystem
    /// 
    /// IMail .NET System class.  This class contains attributes used globally
    /// by the IMail DLL .NET class libraries.
    /// 
    /// Notes:  All getter/setter methods manipulate the Global Registry key or other
    ///         Registry Key based data.
    ///         
    /// --------------------------------------------------------------------------
    /// </summary>
    public static class IMailSystem
    {
        /// <summary>
        /// Both paths include the hive name, which the static Registry.GetValue and SetValue need.
        /// GetValue returns null when the key itself is missing, so the string getters then return
        /// null rather than the empty default.
        /// </summary>
        const string strKey = @"HKEY_LOCAL_MACHINE\software\priveren\imail\global";
        const string strProductKey = @"HKEY_LOCAL_MACHINE\software\priveren\imail";

        public static string TopDir
        {
            get
            {
                // Registry value names match without regard to case, so topdir and TopDir name the
                // same value.
                return (string)Registry.GetValue(strKey, "topdir", string.Empty);
            }
            set
            {
                // Registry.SetValue creates the key when it is missing and stores a string as
                // REG_SZ.
                Registry.SetValue(strKey, "topdir", value);
            }

        }
        public static string DefaultHost
        {
            get
            {
                return (string)Registry.GetValue(strKey, "defhost", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "defhost", value);
            }
        }

        public static string HostName
        {
            get
            {
                return (string)Registry.GetValue(strKey, "HostName", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "HostName", value);
            }
        }

        public static string InstallDate
        {
            get
            {
                return (string)Registry.GetValue(strKey, "instdate", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "instdate", value);
            }
        }

        public static string SerialNumber
        {
            get
            {
                return (string)Registry.GetValue(strKey, "SerialNumber", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "SerialNumber", value);
            }
        }

        public static string LogDir
        {
            get
            {
                return (string)Registry.GetValue(strKey, "LogDir", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "LogDir", value);
            }
        }

        public static string SendName
        {
            get
            {
                return (string)Registry.GetValue(strKey, "SendName", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "SendName", value);
            }
        }

        public static string NameServer
        {
            get
            {
                return (string)Registry.GetValue(strKey, "NameServer", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "NameServer", value);
            }
        }

        public static string SpoolDir
        {
            get
            {
                return (string)Registry.GetValue(strKey, "SpoolDir", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "SpoolDir", value);
            }
        }

        public static string UsersDir
        {
            get
            {
                return (string)Registry.GetValue(strKey, "UsersDir", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "UsersDir", value);
            }
        }

        public static string WebDir
        {
            get
            {
                return (string)Registry.GetValue(strKey, "WebDir", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "WebDir", value);
            }
        }

        public static string WebRoot
        {
            get
            {
                return (string)Registry.GetValue(strKey, "WebRoot", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "WebRoot", value);
            }
        }

        public static string Version
        {
            get
            {
                return (string)Registry.GetValue(strKey, "Version", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "Version", value);
            }
        }

        public static int MaxDBConnections
        {
            get
            {
                // The unboxing cast needs a DWORD. A value of another type throws
                // InvalidCastException, and a missing key gives null, which throws
                // NullReferenceException. A missing value gives 0.
                return (int) Registry.GetValue(strKey, "MaxConnect",0);
            }
            set
            {
                // Writing an explicit DWORD lets the getter's int cast succeed on the way back.
                Registry.SetValue(strKey, "MaxConnect", value, RegistryValueKind.DWord);
            }
        }

        public static bool IsMultiConnect
        {
            get
            {
                // Only a stored 1 reads as true; any other number, such as 2, reads as false. The
                // setter writes only 1 or 0, so its values round-trip.
                return (int)Registry.GetValue(strKey, "UseMultiConnect", 0) == 1;
            }
            set
            {
                if(value)
                    Registry.SetValue(strKey, "UseMultiConnect", 1, RegistryValueKind.DWord);
                else
                    Registry.SetValue(strKey, "UseMultiConnect", 0, RegistryValueKind.DWord);
            }
        }

        public static bool AVInstalled
        {
            get
            {
                return (int)Registry.GetValue(strKey, "ScanInstalled", 0) == 1;
            }
            set
            {
                if (value)
                    Registry.SetValue(strKey, "ScanInstalled", 1, RegistryValueKind.DWord);
                else
                    Registry.SetValue(strKey, "ScanInstalled", 0, RegistryValueKind.DWord);
            }
        }

        public static bool SkipAntispamOnRelay
        {
            get
            {
                return (int)Registry.GetValue(strKey, "SkipAntiSpamOnRelay", 0) == 1;
            }
            set
            {
                if (value)
                    Registry.SetValue(strKey, "SkipAntiSpamOnRelay", 1, RegistryValueKind.DWord);
                else
                    Registry.SetValue(strKey, "SkipAntiSpamOnRelay", 0, RegistryValueKind.DWord);
            }
        }

        public static string LogAppName
        {
            get
            {
                return (string)Registry.GetValue(strKey, "LogAppName", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "LogAppName", value);
            }
        }

        public static string LogFilePrefix
        {
            get
            {
                return (string)Registry.GetValue(strKey, "LogFilePrefix", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "LogFilePrefix", value);
            }
        }

        public static string LogHost
        {
            get
            {
                return (string)Registry.GetValue(strKey, "LogHost", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "LogHost", value);
            }
        }

        public static string GatewayHost
        {
            get
            {
                // Several value names differ from their property names: GateHost here, MaxConnect,
                // defhost and instdate. Searching the registry needs the value names.
                return (string)Registry.GetValue(strKey, "GateHost", string.Empty);
            }
            set
            {
                Registry.SetValue(strKey, "GateHost", value);
            }
        }

        public static string Product
        {
           
		    get
            {
                // The getter gives N/A when the value is missing and null when the product key
                // itself is missing.
                string strRet = (string)Registry.GetValue(strProductKey, "ProductName", "N/A");
                return strRet;
            }
        }

        public static string ActivationKey
        {
            get
            {
                string strRet;
                strRet = (string)Registry.GetValue(strProductKey, "ActivationKey", "N/A");
                return strRet;
            }
            set
            {
                Registry.SetValue(strKey, "ActivationKey", value);
            }
        }

        public static int UserCount
        {
            get
            {
                string strRet;
                strRet = (string)Registry.GetValue(strProductKey, "UserCount", "0");
                int iRet;
                // The user count is stored as a string. TryParse leaves 0 for text that is not a
                // whole number, such as "abc" or "". A DWORD value fails the string cast and
                // throws.
                int.TryParse(strRet, out iRet);
                return iRet;
            }
        }

        public static int TrialDays
        {
            get
            {
                // This value is stored as a DWORD, unlike UserCount, and a missing value reads as
                // 0.
                int iRet = (int)Registry.GetValue(strProductKey, "DaysRemaining", 0);
                return iRet;
            }
       }

        public static bool IsActivated
        {
            get
            {
                int iRet = (int)Registry.GetValue(strProductKey, "Activation", 0);
                // Only the value 2 counts as activated; 0, 1 or a missing value all read as false.
                return iRet == 2;
            }
        }

        public static bool BlockRuleHeaders
        {
            get
            {
                return (int)Registry.GetValue(strKey, "BlockRuleHdr", 0) == 1;
            }
            set
            {
                // An int passed without a kind is stored as REG_DWORD, like the explicit-kind
                // setters above, so the getter's cast still works.
                Registry.SetValue(strKey, "BlockRuleHdr", value ? 1 : 0);
            }
        }

        public static bool RequireCramMD5
        {
            get
            {
                return (int)Registry.GetValue(strKey, "RequireCramMD5", 0) == 1;
            }
            set
            {
                Registry.SetValue(strKey, "RequireCramMD5", value ? 1 : 0);
            }
        }
    }
}
