/*
 * Loads and saves the SMTPD32 service settings: scalar values from the registry keys in rk,
 * queuerk and strGlobalRegKey, two plain-text lists (kill.lst and accept.txt), and three
 * IPAccessFile lists under IMailSystem.TopDir. Load fills private fields, the properties read and
 * change only those fields, and Save writes the fields back, so Load must run before Save. Some
 * settings are packed into the nFlags bit mask or spread over several booleans, and the Relay and
 * flag properties translate between those and single values. Save deletes a list's file when that
 * list is empty rather than writing an empty file.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace IMailAPI_NET
{
    /// <summary>
    /// Holds one in-memory copy of each setting; nothing reaches the registry or disk until Save.
    /// Setters store what they are given without range checks, except HostDelimiters, which falls
    /// back to a default.
    /// </summary>
    public class SMTPService:ServiceBase
    {
        /// <summary>
        /// Stored as a plain integer under LogLevel through nLogType, so the numeric values here
        /// are the ones on disk and must not be renumbered.
        /// </summary>
        public enum LOGTYPE
        {
            None =0,
            SysMMDD = 1,
            APP = 2,
            LogServer = 3,
        }
        /// <summary>
        /// Not stored as such: the Relay property derives it from three booleans and the
        /// FLAG_ACCEPTANY bit, and writes it back by setting them.
        /// </summary>
        public enum RELAYTYPE
        {
            NoRelay =0,
            Addresses = 1,
            LocalUsers = 2,
            LocalHosts = 3,
            Anyone = 4,
        }

        /// <summary>
        /// Bit masks for nFlags, stored as the SMTPFlags registry value. Bits with no property in
        /// this class are kept as loaded and written back unchanged by Save.
        /// </summary>
        private const int FLAG_GATEALL = 0x01;
        private const int FLAG_ACCEPTANY = 0x02;
        private const int FLAG_ALLOWLIST = 0x04;
        private const int FLAG_ALLOWVIEW = 0x08;
        private const int FLAG_DEBUG = 0x10;
        private const int FLAG_RELAY_LOCAL = 0x20;
        private const int FLAG_AUTO_DENY_HACK = 0x40;

        /// <summary>
        /// These reuse the values 0x01 and 0x02, the same bits as FLAG_GATEALL and FLAG_ACCEPTANY,
        /// so they form a separate set and would read those bits if tested against nFlags.
        /// </summary>
        private const int FLAG_SUBPRIVATE = 0x01;
        private const int FLAG_SUBPUBLIC = 0x02;
		
        /// <summary>
        /// Used when SMTPFlags is missing from the registry: 0x20 | 0x04 | 0x08 | 0x40 = 0x6C, so
        /// groups and views are allowed and auto-deny is on, while ACCEPTANY is off.
        /// </summary>
        private const int DEFAULT_FLAGS = (FLAG_RELAY_LOCAL | FLAG_ALLOWLIST | FLAG_ALLOWVIEW | FLAG_AUTO_DENY_HACK);

        /// <summary>
        /// Fallback for HostDelimiters both when the registry value is missing and when the setter
        /// receives null or whitespace.
        /// </summary>
        private const string strDefaultHostDelimeters = "@%*:$&";
        /// <summary>
        /// Full registry key names for the service parameters and the queue manager parameters.
        /// Both are built in Load, and Save writes to both keys.
        /// </summary>
        private string rk;
        private string queuerk;
        /// <summary>
        /// Paths for the five list files, all built in Load from IMailSystem.TopDir; Save uses the
        /// same paths to write or delete each file.
        /// </summary>
        private string strKillFile;
        private string strControlAccessFile;
        private string strAcceptFile;
        private string strWhiteListFile;
        private string strAddressFile;

        /// <summary>
        /// Whole file contents as one string with "\r\n" between lines. Load always sets these to a
        /// non-null value, even when the file is missing.
        /// </summary>
        private string strAcceptList;
        private string strKillList;
        
        /// <summary>
        /// Created in Load from their own file paths; they stay null until Load runs, and Save
        /// calls Count on them.
        /// </summary>
        private IPAccessFile ControlAccess = null;
        private IPAccessFile WhiteList = null;
        private IPAccessFile RelayAddresses = null;

        /// <summary>
        /// Bit mask loaded from SMTPFlags. DenyHackAttempt, AllowRemoteMailGroups,
        /// AllowRemoteViewGroups and Relay each change only their own bit, so the other bits
        /// survive a round trip.
        /// </summary>
        private int nFlags;
        private int nLogType;
        /// <summary>
        /// Together with FLAG_ACCEPTANY these three booleans encode one RELAYTYPE; the Relay setter
        /// leaves at most one of them true.
        /// </summary>
        private bool bNoRelayLocal;
        private bool bRelayLocalOnly;
        private bool bRelayUsersOnly;
        /// <summary>
        /// Kept under its own Debug registry value, separate from the FLAG_DEBUG bit in nFlags.
        /// </summary>
        private bool bDebugLog;
        private bool bVerboseLog;
        private bool bEnableSSL;
        private bool bEnableTLS;
        private int nSSLPort;
        private int nMaxInvalidRecips;
        private int nSoftErrorLimit;
        private int nHardErrorLimit;
        private int nMinutesDeny;
        private int nErrorDelay;
        private string strCopyAddress;
        private bool bCheckValidSender;
        /// <summary>
        /// Defaults to true when DisableVRFY is missing from the registry, unlike most of the other
        /// booleans here.
        /// </summary>
        private bool bDisableVRFY ;
        private int nMaxRecipients;
        private int nDelayRecipients;
        /// <summary>
        /// Stored under strGlobalRegKey rather than rk, like the mailbox delimiters and SendName.
        /// </summary>
        private string strHostDelimiters;
        private int nMaxConnections;
        private int nMinThreads;
        private int nMaxThreads;
        private string strMailboxDelimiters;
        private string strHelloMsg;
        private string strSendname;
        private int nExtraPort;
        private bool bEnableExtraPort;
        private bool bForceAuthOnExtraPort;
        private bool bEnableListenAllIP;
        private bool bDisableAUTH;
        private int nPort;
        /// <summary>
        /// Replacing the object changes what Save writes: when its Count is above zero Save calls
        /// this object's own Save; otherwise Save deletes the file at the path Load chose. A null
        /// assigned here makes Save throw.
        /// </summary>
        public IMailAPI_NET.IPAccessFile ControlAccessClass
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
        public IMailAPI_NET.IPAccessFile WhiteListClass
        {
            get
            {
                return WhiteList;
            }
            set
            {
                WhiteList = value;
            }
        }
        public IMailAPI_NET.IPAccessFile RelayAddressesClass
        {
            get
            {
                return RelayAddresses;
            }
            set
            {
                RelayAddresses = value;
            }
        }
		
        /// <summary>
        /// Sets the registry key names and file paths, reads every registry value into fields, then
        /// reads the two text lists and builds the three IPAccessFile objects. Save depends on all
        /// of these being set.
        /// </summary>
        protected override void Load()
        {
            myController = new ServiceController("SMTPD32");
            rk = strBaseRegKey + "smtpd32"+"\\"+"parameters";
            queuerk = strBaseRegKey + "QueueMgr"+"\\"+"parameters";

            strKillFile = IMailSystem.TopDir  + "\\"+"kill.lst";
            strControlAccessFile = IMailSystem.TopDir  + "\\"+ "smtpd32.acc";
            strAcceptFile = IMailSystem.TopDir  + "\\"+"accept.txt";
            strWhiteListFile = IMailSystem.TopDir  + "\\"+"smtpd32.ewl";
            strAddressFile = IMailSystem.TopDir  + "\\"+"smtpd32.loc";

            // Registry.GetValue returns the given default when the value name is missing. Every
            // read here sits in one try block; a failing read or cast fails the load, so that no
            // Save writes defaults over the stored values.
            try
            {
                // Registry.GetValue returns null when the key itself does not exist. The string
                // casts then yield null, and the first int cast below throws, which fails the
                // load.
                strHostDelimiters = (string)Microsoft.Win32.Registry.GetValue(strGlobalRegKey, "HostDelimiters", strDefaultHostDelimeters);
                strMailboxDelimiters = (string)Microsoft.Win32.Registry.GetValue(strGlobalRegKey, "MailboxSplitChar", "");
                strSendname = (string)Microsoft.Win32.Registry.GetValue(strGlobalRegKey, "SendName", "");

                // Each boolean is true only when the stored number is exactly 1. A stored 2 reads
                // as false, and Save then writes it back as 0.
                bNoRelayLocal = (int)Microsoft.Win32.Registry.GetValue(rk, "NoRelayLocal", 1) == 1;
                bRelayLocalOnly = (int)Microsoft.Win32.Registry.GetValue(rk, "RelayLocalOnly", 0) == 1;
                bRelayUsersOnly = (int)Microsoft.Win32.Registry.GetValue(rk, "RelayUsersOnly", 0) == 1;

                // Missing SMTPFlags gives DEFAULT_FLAGS (0x6C). A stored value is taken as it is,
                // so a value without FLAG_AUTO_DENY_HACK leaves DenyHackAttempt false.
                nFlags = (int)Microsoft.Win32.Registry.GetValue(rk, "SMTPFlags", DEFAULT_FLAGS);
                // No range check happens here; a stored number outside 0–3 reaches LogType as an
                // undefined LOGTYPE value.
                nLogType = (int)Microsoft.Win32.Registry.GetValue(rk, "LogLevel", 0);
                
                bDebugLog = (int)Microsoft.Win32.Registry.GetValue(rk, "Debug", 0) == 1;
                bVerboseLog = (int)Microsoft.Win32.Registry.GetValue(rk, "Verbose", 0) == 1;

                nSSLPort = (int)Microsoft.Win32.Registry.GetValue(rk, "SSLPort", 0);
                bEnableSSL = (int)Microsoft.Win32.Registry.GetValue(rk, "EnableSSLListener", 0) == 1;
                bEnableTLS = (int)Microsoft.Win32.Registry.GetValue(rk, "EnableTLS", 0) == 1;
                nMaxInvalidRecips = (int)Microsoft.Win32.Registry.GetValue(rk, "MaxInvalidRCPTsPerSession", 0);
                nSoftErrorLimit = (int)Microsoft.Win32.Registry.GetValue(rk, "SoftErrorLimit", 0);
                nHardErrorLimit = (int)Microsoft.Win32.Registry.GetValue(rk, "HardErrorLimit", 0);
                nMinutesDeny = (int)Microsoft.Win32.Registry.GetValue(rk, "DenyAccessMinutes", 0);
                nErrorDelay = (int)Microsoft.Win32.Registry.GetValue(rk, "ErrorDelaySeconds", 0);

                bCheckValidSender = (int)Microsoft.Win32.Registry.GetValue(rk, "CheckValidFrom", 0) == 1;

                bDisableVRFY = (int)Microsoft.Win32.Registry.GetValue(rk, "DisableVRFY", 1) == 1;
                strCopyAddress = (string)Microsoft.Win32.Registry.GetValue(rk, "CopyAddress", "");

                nMaxRecipients = (int)Microsoft.Win32.Registry.GetValue(rk, "MaxRCPTPerMessage", 0);
                nDelayRecipients = (int)Microsoft.Win32.Registry.GetValue(rk, "DelayBetweenRCPT", 0);

                nMaxConnections = (int)Microsoft.Win32.Registry.GetValue(rk, "ServerMaxConnections", 0);

                nMinThreads = (int)Microsoft.Win32.Registry.GetValue(rk, "MinThreads", 0);
                nMaxThreads = (int)Microsoft.Win32.Registry.GetValue(rk, "MaxThreads", 0);

                strHelloMsg = (string)Microsoft.Win32.Registry.GetValue(rk, "HelloMsg", "");

                nExtraPort = (int)Microsoft.Win32.Registry.GetValue(rk, "ExtraPort", 0);
                bEnableExtraPort = (int)Microsoft.Win32.Registry.GetValue(rk, "EnableExtraPort", 0) == 1;
                bForceAuthOnExtraPort = (int)Microsoft.Win32.Registry.GetValue(rk, "ForceAuthOnExtraPort", 0) == 1;
                bEnableListenAllIP = (int)Microsoft.Win32.Registry.GetValue(rk, "ListenOnAllAddrs", 0) == 1;

                nPort = (int)Microsoft.Win32.Registry.GetValue(rk, "Port", 0);
                bDisableAUTH = (int)Microsoft.Win32.Registry.GetValue(rk, "DisableAuth", 0) == 1;
            } 
            catch 
            {
                throw;
            }

            // A missing kill.lst gives an empty list, not null, so the Trim call in Save works on
            // a fresh install.
            if (File.Exists(strKillFile))
            {
                StreamReader sr = File.OpenText(strKillFile);
                string line;
                StringBuilder sb = new StringBuilder();
                if (sr != null) 
                {
                    // Lines are joined by "\r\n"; the final line break is dropped.
                    while ((line=sr.ReadLine()) != null) 
                    {
                        // Example: file lines "a", "b" give "a\r\nb". Save writes it back with
                        // WriteLine, which adds one trailing break, so the next Load gives the
                        // same string again.
                        sb.Append(sb.Length > 0 ? "\r\n" : "").Append(line);
                    }
                    sr.Close();
                }
                strKillList = sb.ToString();
            }
            else
                strKillList = "";

            // Same reading as for kill.lst: a missing accept.txt gives an empty string, and
            // existing lines are joined with "\r\n".
            if (File.Exists(strAcceptFile))
            {
                StreamReader sr = File.OpenText(strAcceptFile);
                string line;
                StringBuilder sb = new StringBuilder();
                if (sr != null) 
                {
                    while ((line=sr.ReadLine()) != null) 
                    {
                        sb.Append(sb.Length > 0 ? "\r\n" : "").Append(line);
                    }
                    sr.Close();
                }
                strAcceptList = sb.ToString();
            }
            else
                strAcceptList = "";

            // Built after the registry reads, so a failed registry read leaves these null as well
            // as leaving the fields partly filled.
            ControlAccess = new IMailAPI_NET.IPAccessFile(strControlAccessFile);
            WhiteList = new IMailAPI_NET.IPAccessFile(strWhiteListFile);
            RelayAddresses = new IMailAPI_NET.IPAccessFile(strAddressFile);
        }

        /// <summary>
        /// Registry values are written first and the list files after. A failure inside the
        /// registry block is caught, so the file steps still run; it is thrown again after them.
        /// </summary>
        public override void Save()
        {
            // Keeps the first registry failure so that the list files below are still written or
            // deleted before the exception leaves Save.
            Exception registryError = null;
            try
            {
                // The three string values go to strGlobalRegKey without a value kind, so SetValue
                // stores them as strings; a null field makes SetValue throw, which is kept in
                // registryError.
                Microsoft.Win32.Registry.SetValue(strGlobalRegKey, "HostDelimiters", strHostDelimiters);
                Microsoft.Win32.Registry.SetValue(strGlobalRegKey, "MailboxSplitChar", strMailboxDelimiters);
                Microsoft.Win32.Registry.SetValue(strGlobalRegKey, "SendName", strSendname);

                // Booleans are written as DWORD 1 or 0, matching the "== 1" test in Load.
                Microsoft.Win32.Registry.SetValue(rk, "NoRelayLocal", (bNoRelayLocal ? 1 : 0), Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "RelayLocalOnly", (bRelayLocalOnly ? 1 : 0), Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "RelayUsersOnly", (bRelayUsersOnly ?1  : 0), Microsoft.Win32.RegistryValueKind.DWord);

                // The whole mask is written back, including bits that no property here changes.
                Microsoft.Win32.Registry.SetValue(rk, "SMTPFlags", nFlags, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "LogLevel", nLogType, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "Debug", bDebugLog ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "Verbose", bVerboseLog ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);

                Microsoft.Win32.Registry.SetValue(rk, "SSLPort", nSSLPort, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "EnableSSLListener", (bEnableSSL ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "EnableTLS", (bEnableTLS ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "MaxInvalidRCPTsPerSession", nMaxInvalidRecips, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "SoftErrorLimit", nSoftErrorLimit, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "HardErrorLimit", nHardErrorLimit, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "DenyAccessMinutes", nMinutesDeny, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "ErrorDelaySeconds", nErrorDelay, Microsoft.Win32.RegistryValueKind.DWord);

                Microsoft.Win32.Registry.SetValue(rk, "CheckValidFrom", (bCheckValidSender ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);

                Microsoft.Win32.Registry.SetValue(rk, "DisableVRFY", (bDisableVRFY ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "CopyAddress", strCopyAddress);

                Microsoft.Win32.Registry.SetValue(rk, "MaxRCPTPerMessage", nMaxRecipients, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "DelayBetweenRCPT", nDelayRecipients, Microsoft.Win32.RegistryValueKind.DWord);

                Microsoft.Win32.Registry.SetValue(rk, "ServerMaxConnections", nMaxConnections, Microsoft.Win32.RegistryValueKind.DWord);

                Microsoft.Win32.Registry.SetValue(rk, "MinThreads", nMinThreads, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "MaxThreads", nMaxThreads, Microsoft.Win32.RegistryValueKind.DWord);

                Microsoft.Win32.Registry.SetValue(rk, "HelloMsg", strHelloMsg);

                Microsoft.Win32.Registry.SetValue(rk, "ExtraPort", nExtraPort, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "EnableExtraPort", (bEnableExtraPort ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "ForceAuthOnExtraPort", (bForceAuthOnExtraPort ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "ListenOnAllAddrs", (bEnableListenAllIP ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);

                Microsoft.Win32.Registry.SetValue(rk, "Port", nPort, Microsoft.Win32.RegistryValueKind.DWord);
                Microsoft.Win32.Registry.SetValue(rk, "DisableAuth", (bDisableAUTH ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);

                // Verbose is written to the queue manager key as well as to rk, but Load reads it
                // only from rk.
                Microsoft.Win32.Registry.SetValue(queuerk, "Verbose", (bVerboseLog ? 1:0), Microsoft.Win32.RegistryValueKind.DWord);
            } 
            catch (Exception e)
            {
                registryError = e;
            }

            // A list that is empty or only whitespace deletes kill.lst instead of writing it. A
            // null assigned through KillList makes Trim throw here.
            if (strKillList.Trim().Length > 0)
            {
                // File.CreateText replaces any existing file, so the whole list is rewritten.
                StreamWriter sw = File.CreateText(strKillFile);
                if (sw != null)
                {
                    // The string already holds "\r\n" between lines; WriteLine adds only the final
                    // line break.
                    sw.WriteLine(strKillList);
                    sw.Close();
                }
            }
            else
                if (File.Exists(strKillFile))
                    File.Delete(strKillFile);

            // Same rule as the kill list: a blank accept list removes accept.txt, a null makes
            // Trim throw.
            if (strAcceptList.Trim().Length > 0)
            {
                StreamWriter sw = File.CreateText(strAcceptFile);
                if (sw != null)
                {
                    sw.WriteLine(strAcceptList);
                    sw.Close();
                }
            }
            else
                if (File.Exists(strAcceptFile))
                    File.Delete(strAcceptFile);

            // An IPAccessFile with no entries removes its file rather than saving an empty one;
            // this depends on Load having created the object.
            if (ControlAccess.Count > 0)
                ControlAccess.Save();
            else
                if (File.Exists(strControlAccessFile))
                    File.Delete(strControlAccessFile);

            if (WhiteList.Count > 0)
                WhiteList.Save();
            else
                if (File.Exists(strWhiteListFile))
                    File.Delete(strWhiteListFile);
            
            if (RelayAddresses.Count > 0)
                RelayAddresses.Save();
            else
                if (File.Exists(strAddressFile))
                    File.Delete(strAddressFile);

            // Rethrows the stored exception object, so its original stack trace is replaced by one
            // that starts here.
            if (registryError != null)
                throw registryError;
        }
        
        /// <summary>
        /// Raw text with lines separated by "\r\n"; nothing is split or checked until Save writes
        /// it to accept.txt.
        /// </summary>
        public string AcceptList
        {
            get
            {
                return strAcceptList;
            }
            set
            {
                strAcceptList = value;
            }
        }

        /// <summary>
        /// Raw text for kill.lst with "\r\n" between lines; setting an empty or whitespace value
        /// makes Save delete the file.
        /// </summary>
        public string KillList
        {
            get
            {
                return strKillList;
            }
            set
            {
                strKillList = value;
            }
        }

        public bool DisableAuth
        {
            get
            {
                return bDisableAUTH;
            }
            set
            {
                bDisableAUTH = value;
            }
        }

        public int Port
        {
            get
            {
                return nPort;
            }
            set
            {
                nPort = value;
            }
        }

        public int MaxRecipients
        {
            get
            {
                return nMaxRecipients;
            }
            set
            {
                nMaxRecipients = value;
            }
        }

        public bool ListenOnAllIP
        {
            get
            {
                return bEnableListenAllIP;
            }
            set
            {
                bEnableListenAllIP = value;
            }
        }

        public bool EnableExtraPort
        {
            get
            {
                return bEnableExtraPort;
            }
            set
            {
                bEnableExtraPort = value;
            }
        }

        public bool ForceAuthOnExtraPort
        {
            get
            {
                return bForceAuthOnExtraPort;
            }
            set
            {
                bForceAuthOnExtraPort = value;
            }
        }

        public int ExtraPort
        {
            get
            {
                return nExtraPort;
            }
            set
            {
                nExtraPort = value;
            }
        }

        public string SendName
        {
            get
            {
                return strSendname;
             }
            set
            {
                strSendname = value;
            }
         }

        public string HelloMsg
        {
            get
            {
                return strHelloMsg;
            }
            set
            {
                strHelloMsg = value;
            }
        }

        public string MailboxDelimiters
        {
            get
            {
                return strMailboxDelimiters;
            }
            set
            {
                strMailboxDelimiters = value;
            }
        }

        public int MaxThreads
        {
            get
            {
                return nMaxThreads;
            }
            set
            {
                nMaxThreads = value;
            }
        }
        
        public int MinThreads
        {
            get
            {
                return nMinThreads;
            }
            set
            {
                nMinThreads = value;
            }
        }

        /// <summary>
        /// Unlike Load, the setter replaces null or whitespace with "@%*:$&amp;"; an empty string
        /// stored in the registry is still loaded as empty.
        /// </summary>
        public string HostDelimiters
        {
            get
            {
                return strHostDelimiters;
            }
            set
            {
                strHostDelimiters = value;
                if (strHostDelimiters == null || strHostDelimiters.Trim().Length == 0)
                    strHostDelimiters = strDefaultHostDelimeters;
            }
        }

        public int MaxConnections
        {
            get
            {
                return nMaxConnections;
            }
            set
            {
                nMaxConnections = value;
            }
        }
        
        public int DelayBetweenRecipients
        {
            get
            {
                return nDelayRecipients;
            }
            set
            {
                nDelayRecipients = value;
            }
        }

        public string CopyAddress
        {
            get
            {
                return strCopyAddress;
            }
            set
            {
                strCopyAddress = value;
            }
        }

        public bool DisableVRFY
        {
            get
            {
                return bDisableVRFY;
            }
            set
            {
                bDisableVRFY = value;
            }
        }

        /// <summary>
        /// Reads and toggles only bit 0x40. Example: nFlags 0x6C set to false gives 0x6C &amp;
        /// ~0x40 = 0x2C, leaving the other bits as they were.
        /// </summary>
        public bool DenyHackAttempt
        {
            get
            {
                return ((nFlags & FLAG_AUTO_DENY_HACK) == FLAG_AUTO_DENY_HACK);
            }
            set
            {
                if (value == true)
                    nFlags |= FLAG_AUTO_DENY_HACK;
                else
                    nFlags &= (~FLAG_AUTO_DENY_HACK);
            }
        }

        public bool CheckValidSender
        {
            get
            {
                return bCheckValidSender;
            }
            set
            {
                bCheckValidSender = value;
            }
        }

        /// <summary>
        /// Toggles only bit 0x04 of nFlags; on by default through DEFAULT_FLAGS.
        /// </summary>
        public bool AllowRemoteMailGroups
        {
            get
            {
                return ((nFlags & FLAG_ALLOWLIST) == FLAG_ALLOWLIST);
            }
            set
            {
                if (value == true)
                    nFlags |= FLAG_ALLOWLIST;
                else
                    nFlags &= (~FLAG_ALLOWLIST);
            }
        }
    
        /// <summary>
        /// Toggles only bit 0x08 of nFlags; on by default through DEFAULT_FLAGS.
        /// </summary>
        public bool AllowRemoteViewGroups
        {
            get
            {
                return ((nFlags & FLAG_ALLOWVIEW) == FLAG_ALLOWVIEW);
            }
            set
                {
                if (value == true)
                    nFlags |= FLAG_ALLOWVIEW;
                else
                    nFlags &= (~FLAG_ALLOWVIEW);
            }
        }

        public int ErrorDelaySeconds
        {
            get
            {
                return nErrorDelay;
            }
            set
            {
                nErrorDelay = value;
            }
        }

        public int DenyAccessMinutes
        {
            get
            {
                return nMinutesDeny;
            }
            set
            {
                nMinutesDeny = value;
            }
        }

        public int HardErrorLimit
        {
            get
            {
                return nHardErrorLimit;
            }
            set
            {
                nHardErrorLimit = value;
            }
        }

        public int SoftErrorLimit
        {
            get
            {
                return nSoftErrorLimit;
            }
            set
            {
                nSoftErrorLimit = value;
            }
        }

        public int InvalidRecipients
        {
            get
            {
                return nMaxInvalidRecips;
            }
            set
            {
                nMaxInvalidRecips = value;
            }
        }

        public bool EnableTLS
        {
            get
            {
                return bEnableTLS;
            }
            set
            {
                bEnableTLS = value;
            }
        }

        public bool EnableSSL
        {
            get
            {
                return bEnableSSL;
            }
            set
            {
                bEnableSSL = value;
            }
        }

        public int SSLPort
        {
            get
            {
                return nSSLPort;
            }
            set
            {
                nSSLPort = value;
            }
        }

        public LOGTYPE LogType
        {
            get
            {
                // The cast does not validate, so any stored integer passes through, and assigning
                // an undefined LOGTYPE value stores its number unchanged.
                return (LOGTYPE)nLogType;
            }
            set
            {
                nLogType = (int)value;
            }
        }

        /// <summary>
        /// The same field feeds Verbose under both rk and queuerk in Save.
        /// </summary>
        public bool Verbose
        {
            get
            {
                return bVerboseLog;
            }
            set
            {
                bVerboseLog =value;
            }
        }

        public bool Debug
        {
            get
            {
                return bDebugLog ;
            }
            set
            {
                bDebugLog = value;
            }
        }

        /// <summary>
        /// The getter checks in a fixed order, and the first match wins. Example: bNoRelayLocal
        /// true and FLAG_ACCEPTANY set returns NoRelay. With no stored values, NoRelayLocal
        /// defaults to 1, so a fresh install reads as NoRelay.
        /// </summary>
        public RELAYTYPE Relay
        {
            get
            {
                // Addresses is the fallback when no boolean is true and ACCEPTANY is clear, so it
                // has no marker of its own.
                if (bNoRelayLocal == true)
                    return RELAYTYPE.NoRelay;
                else
                    if (bRelayLocalOnly == true)
                    return RELAYTYPE.LocalHosts;
                else
                    if (bRelayUsersOnly == true)
                    return RELAYTYPE.LocalUsers;
                else
                    if ((nFlags & FLAG_ACCEPTANY) == FLAG_ACCEPTANY)
                    return RELAYTYPE.Anyone;
                else
                    return RELAYTYPE.Addresses;
            }
            // Clears all four markers first, then sets at most one, so the getter gives back the
            // value that was set. Example: Addresses sets nothing, and the getter falls through to
            // Addresses.
            set
            {
                bNoRelayLocal = false;
                bRelayLocalOnly = false;
                bRelayUsersOnly = false;

                // ACCEPTANY is cleared for every value, so switching from Anyone to any other type
                // turns it off; FLAG_RELAY_LOCAL is not touched.
                nFlags &= (~FLAG_ACCEPTANY);
                // Addresses and any undefined value have no case and leave every marker cleared,
                // which the getter reads as Addresses.
                switch (value) 
                {
                    case RELAYTYPE.Anyone:
                        nFlags |= FLAG_ACCEPTANY;
                        break;
                    case RELAYTYPE.NoRelay:
                        bNoRelayLocal = true;
                        break;
                    case RELAYTYPE.LocalHosts:
                        bRelayLocalOnly = true;
                        break;
                    case RELAYTYPE.LocalUsers:
                        bRelayUsersOnly = true;
                        break;
                        
                }
            }
        }
		
        /// <summary>
        /// Sets strServiceKey from strBaseRegKey; unlike rk in Load, a backslash is put before the
        /// service name here.
        /// </summary>
        protected override void SetServiceKey()
        {
            strServiceKey = strBaseRegKey + "\\SMTPD32";
        }
    }
}
