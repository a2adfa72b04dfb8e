/*
 * Exposes the queue manager's settings as properties and keeps them in three registry locations:
 * the QueueMgr parameters key, the SMTPD32 parameters key and the global key. Load reads every
 * value with a fallback default and sets the two key paths in rk and smtprk. Load must therefore
 * run before Save, which writes all values back to the same places and then asks the running
 * service to reread them. The remaining public methods each forward a single request to the native
 * helper library, and each does nothing while IsRunning is false.
 */
using System;
using Microsoft.Win32;
using System.ServiceProcess;
using System.ComponentModel.Design;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
    public class QueueMgrService : ServiceBase
    {
        /// <summary>
        /// These calls go to native exported functions with the stdcall convention. None takes
        /// arguments or returns anything, except SendNow, which takes a path.
        /// </summary>
        [DllImport("IMailAPI_Helper.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void StartQueueRun();
        [DllImport("IMailAPI_Helper.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void ResetFromRegistry();
        [DllImport("IMailAPI_Helper.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void ClearCache();
        [DllImport("IMailAPI_Helper.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void ClearSkip();
        [DllImport("IMailAPI_Helper.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void SendNow(string strPath);

        /// <summary>
        /// These initializers are what the properties return before Load runs, and each matches the
        /// fallback Load uses when its value is absent.
        /// </summary>
        private int nDeliveryThreads = 30;
        private int nMaxRetryThreads = 15;
        private int nListenPipes = 4;
        private int nRetryTimer = 30;
        private String strDailyReportAddress = "";
        private Boolean bAutoRestart = true;
        private int nMaxDNSCache = 200;
        private int nMaxSkipList = 200;
        private int nSkipTime = 5;
        private String strHelloMsg = "";
        private int nMaxTriesNullSender = 10;
        private String strDNS = "";
        private String strGateway = "";

        /// <summary>
        /// Full registry paths, root name included, of the QueueMgr and SMTPD32 parameter keys;
        /// they stay null until Load sets them.
        /// </summary>
        private String rk, smtprk;
        /// <summary>
        /// These fields have no initializer, so before Load they are false or 0 even where Load's
        /// fallback differs. Examples are NumTry, whose fallback is 20, and EnableDNSCache, whose
        /// fallback is true.
        /// </summary>
        private Boolean bDeleteOrphans, bEnableDNSCache, bEnableSkipList;
        private int nTries;
        private int nLogType;
        private Boolean bDebugLog, bVerboseLog;
        private int nGatewayTries;
        private Boolean bEnableGateway;

        public int DeliveryThreads
        {
            get
            {
                return (nDeliveryThreads);
            }
            set
            {
                nDeliveryThreads = value;
            }
        }

        public int MaxRetryThreads
        {
            get
            {
                return (nMaxRetryThreads);
            }
            set
            {
                nMaxRetryThreads = value;
            }
        }

        public int ListenPipes
        {
            get
            {
                return (nListenPipes);
            }
            set
            {
                nListenPipes = value;
            }
        }

        public int RetryTime
        {
            get
            {
                return (nRetryTimer);
            }
            set
            {
                nRetryTimer = value;
            }
        }

        public String DailyReportAddress
        {
            get
            {
                return (strDailyReportAddress);
            }
            set
            {
                strDailyReportAddress = value;
            }
        }

        public Boolean DeleteOrphans
        {
            get
            {
                return (bDeleteOrphans);
            }
            set
            {
                bDeleteOrphans = value;
            }
        }

        public Boolean AutoRestart
        {
            get
            {
                return (bAutoRestart);
            }
            set
            {
                bAutoRestart = value;
            }
        }

        public int MaxDNSCache
        {
            get
            {
                return (nMaxDNSCache);
            }
            set
            {
                nMaxDNSCache = value;
            }
        }

        public Boolean EnableDNSCache
        {
            get
            {
                return (bEnableDNSCache);
            }
            set
            {
                bEnableDNSCache = value;
            }
        }

        public int MaxSkipList
        {
            get
            {
                return (nMaxSkipList);
            }
            set
            {
                nMaxSkipList = value;
            }
        }

        public int SkipTime
        {
            get
            {
                return (nSkipTime);
            }
            set
            {
                nSkipTime = value;
            }
        }

        public Boolean EnableSkipList
        {
            get
            {
                return (bEnableSkipList);
            }
            set
            {
                bEnableSkipList = value;
            }
        }

        public String HelloMsg
        {
            get
            {
                return (strHelloMsg);
            }
            set
            {
                strHelloMsg = value;
            }
        }

        /// <summary>
        /// Stored as TryBeforeReturn in the SMTPD32 key.
        /// </summary>
        public int NumTry
        {
            get
            {
                return (nTries);
            }
            set
            {
                nTries = value;
            }
        }

        public int MaxTriesNullSender
        {
            get
            {
                return (nMaxTriesNullSender);
            }
            set
            {
                nMaxTriesNullSender = value;
            }
        }

        public String NameServer
        {
            get
            {
                return (strDNS);
            }
            set
            {
                strDNS = value;
            }
        }

        public int LogType
        {
            get
            {
                return (nLogType);
            }
            set
            {
                nLogType = value;
            }
        }

        public Boolean DebugLogging
        {
            get
            {
                return (bDebugLog);
            }
            set
            {
                bDebugLog = value;
            }
        }

        public Boolean VerboseLogging
        {
            get
            {
                return (bVerboseLog);
            }
            set
            {
                bVerboseLog = value;
            }
        }

        public String GatewayHost
        {
            get
            {
                return (strGateway);
            }
            set
            {
                strGateway = value;
            }
        }

        /// <summary>
        /// Stored as TryBeforeGate in the SMTPD32 key, with a fallback of 0.
        /// </summary>
        public int TriesBeforeGate
        {
            get
            {
                return (nGatewayTries);
            }
            set
            {
                nGatewayTries = value;
            }
        }

        /// <summary>
        /// Stored inverted as Direct in the SMTPD32 key: Direct 0 means the gateway is on, and the
        /// fallback of 1 leaves it off.
        /// </summary>
        public bool EnableGateway
        {
            get
            {
                return (bEnableGateway);
            }
            set
            {
                bEnableGateway = value;
            }
        }

        protected override void Load()
        {
            myController = new ServiceController("QueueMgr");

            // Both rk and smtprk are set before any value is read, so Save has paths even when a
            // read below throws.
            rk = strBaseRegKey + "QueueMgr\\parameters";
            try
            {
                smtprk = strBaseRegKey + "SMTPD32\\parameters";
                // If any read below throws, the load fails, so that no Save writes the initializers
                // over the stored values.
                nDeliveryThreads = (int)Registry.GetValue(rk, "NumThreads", 30);
                nMaxRetryThreads = (int)Registry.GetValue(rk, "NumQueueThreads", 15);
                // ListenPipes is set through its property, which stores the same field.
                ListenPipes = (int)Registry.GetValue(rk, "NumPipes", 4);
                nSkipTime = (int)Registry.GetValue(rk, "SkipTime", 5);
                nRetryTimer = (int)Registry.GetValue(rk, "RetryTime", 30);
                strDailyReportAddress = (String)Registry.GetValue(rk, "DailyReportAddress", "");
                // For these flags only exactly 1 counts as on, so a stored 2 reads as false.
                bAutoRestart = ((int)Registry.GetValue(rk, "AutoRestart", 1)) == 1 ? true : false;
                nMaxDNSCache = (int)Registry.GetValue(rk, "MaxCache", 200);
                bEnableDNSCache = ((int)(Registry.GetValue(rk, "EnableCache", 1))) == 1 ? true : false;
                nMaxSkipList = (int)Registry.GetValue(rk, "MaxSkip", 200);
                bEnableSkipList = ((int)(Registry.GetValue(rk, "EnableSkip", 1))) == 1 ? true : false;
                strHelloMsg = (String)Registry.GetValue(smtprk, "EHLOHost", "");
                // The SMTP retry counts come from the SMTPD32 key; NumTry falls back to 20 and the
                // null-sender limit to 10.
                nTries = (int)Registry.GetValue(smtprk, "TryBeforeReturn", 20);
                nMaxTriesNullSender = (int)Registry.GetValue(smtprk, "NullTryBeforeReturn", 10);
                // NameServer and GateHost live in the global key, not in either parameters key.
                strDNS = (String)Registry.GetValue(strGlobalRegKey, "NameServer", "");
                nLogType = (int)Registry.GetValue(smtprk, "LogLevel", 0);
                bDebugLog = ((int)(Registry.GetValue(smtprk, "Debug", 0))) == 1 ? true : false;
                // Verbose is read from the QueueMgr key only, although Save writes it to both
                // keys.
                bVerboseLog = ((int)(Registry.GetValue(rk, "Verbose", 0))) == 1 ? true : false;
                strGateway = (String)Registry.GetValue(strGlobalRegKey, "GateHost", "");
                nGatewayTries = (int)Registry.GetValue(smtprk, "TryBeforeGate", 0);
                // Only exactly 0 enables the gateway, so any other stored number leaves it off.
                bEnableGateway = ((int)(Registry.GetValue(smtprk, "Direct", 1))) == 0 ? true : false;
                bDeleteOrphans = ((int)(Registry.GetValue(smtprk, "DeleteOrphans", 1))) == 1 ? true : false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Needs rk and smtprk from Load; before Load they are null and the first write throws.
        /// </summary>
        public override void Save()
        {
            try
            {
                // Numbers and flags are written as DWORDs, with flags as 1 or 0. Strings given
                // without a kind are written as REG_SZ.
                Registry.SetValue(rk, "NumThreads", DeliveryThreads, RegistryValueKind.DWord);
                Registry.SetValue(rk, "NumQueueThreads", nMaxRetryThreads, RegistryValueKind.DWord);
                Registry.SetValue(rk, "NumPipes", ListenPipes, RegistryValueKind.DWord);
                Registry.SetValue(rk, "RetryTime", nRetryTimer, RegistryValueKind.DWord);
                Registry.SetValue(rk, "DailyReportAddress", strDailyReportAddress);
                Registry.SetValue(rk, "AutoRestart", bAutoRestart ? 1 : 0, RegistryValueKind.DWord);
                Registry.SetValue(rk, "SkipTime", nSkipTime, RegistryValueKind.DWord);
                Registry.SetValue(rk, "MaxCache", nMaxDNSCache, RegistryValueKind.DWord);
                Registry.SetValue(rk, "EnableCache", bEnableDNSCache ? 1 : 0, RegistryValueKind.DWord);
                Registry.SetValue(rk, "MaxSkip", nMaxSkipList, RegistryValueKind.DWord);
                Registry.SetValue(rk, "EnableSkip", bEnableSkipList ? 1 : 0, RegistryValueKind.DWord);
                Registry.SetValue(smtprk, "EHLOHost", strHelloMsg);
                Registry.SetValue(smtprk, "TryBeforeReturn", nTries, RegistryValueKind.DWord);
                Registry.SetValue(smtprk, "NullTryBeforeReturn", nMaxTriesNullSender, RegistryValueKind.DWord);
                Registry.SetValue(strGlobalRegKey, "NameServer", strDNS);
                Registry.SetValue(smtprk, "LogLevel", nLogType, RegistryValueKind.DWord);
                Registry.SetValue(smtprk, "Debug", bDebugLog ? 1 : 0, RegistryValueKind.DWord);
                // The verbose flag is written to the SMTPD32 key as well as the QueueMgr key, so
                // both hold the same value after a save.
                Registry.SetValue(smtprk, "Verbose", bVerboseLog ? 1 : 0, RegistryValueKind.DWord);
                Registry.SetValue(rk, "Verbose", bVerboseLog ? 1 : 0, RegistryValueKind.DWord);
                Registry.SetValue(strGlobalRegKey, "GateHost", strGateway);
                Registry.SetValue(smtprk, "TryBeforeGate", nGatewayTries, RegistryValueKind.DWord);
                // The inversion mirrors Load: gateway on writes Direct 0.
                Registry.SetValue(smtprk, "Direct", bEnableGateway ? 0 : 1, RegistryValueKind.DWord);
                Registry.SetValue(smtprk, "DeleteOrphans", bDeleteOrphans ? 1 : 0, RegistryValueKind.DWord);
            }
            catch
            {
                throw;
            }

            // The running service is told to reread the registry only when every write above
            // succeeded.
            ReInitializeQueueMgr();
        }

        public void ClearDNSCache()
        {
            // While the service is stopped the call is skipped without error.
            if (IsRunning)
            {
                ClearCache();
            }
        }

        public void ClearSkipList()
        {
            if (IsRunning)
            {
                ClearSkip();
            }
        }

        public void ReInitializeQueueMgr()
        {
            if (IsRunning)
            {
                ResetFromRegistry();
            }
        }

        public void BeginQueueRun()
        {
            if (IsRunning)
            {
                StartQueueRun();
            }
        }

        public void SendFileNow(string strPath)
        {
            if (IsRunning)
            {
                // The path is passed unchanged to the native SendNow.
                SendNow(strPath);
            }
        }

        protected override void SetServiceKey()
        {
            strServiceKey = strBaseRegKey + "QUEUEMGR";
        }
    }
}
