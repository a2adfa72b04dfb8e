/*
 * Wraps one mail account: a native user record held in the sUserInfo struct, plus per-user files
 * kept in the account's directory. Loading asks the native library for the record, using the host
 * info of a DomainData built for strDomain. After a successful load, preferences are read once
 * from preferences.config in the user directory, or taken from the domain's web defaults when that
 * file is missing. Record and preference setters only change memory; nothing reaches the account
 * store until SaveUser writes the struct back and rewrites the preferences file. Info Mgr,
 * forwarding, vacation and signature settings skip the struct: they are small text files whose
 * presence or extension marks them on or off.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace IMailAPI_NET
{
    /// <summary>
    /// Derives from MarshalByRefObject, so a remoting client across an application domain boundary
    /// works through a proxy to this instance. IComparable orders instances by user ID, ignoring
    /// case, through CompareTo.
    /// </summary>
    public class UserData : MarshalByRefObject, System.IComparable
    {
        #region UserInfo bits



        /// <summary>
        /// These are bits of sUserInfo.nFlags. NOACTIVE, NOFINGER, NOCHGPASS, USERMODIFY and
        /// DISABLEIM are negative flags: a set bit turns a right off. Disabled reads the NOACTIVE
        /// bit directly, while the Allow properties report the inverse of their bit.
        /// </summary>
        private const int IUE_FLAG_NOACTIVE = 0x1;
        private const int IUE_FLAG_NOFINGER = 0x2;
        private const int IUE_FLAG_NOCHGPASS = 0x4;
        /// <summary>
        /// WEB, ADMIN, SADM and LADM are positive flags, read and written by WebAccess,
        /// DomainAdmin, SysAdmin and ListAdmin.
        /// </summary>
        private const int IUE_FLAG_WEB = 0x80;
        private const int IUE_FLAG_ADMIN = 0x100;
        private const int IUE_FLAG_SADM = 0x200;
        private const int IUE_FLAG_LADM = 0x400;
        private const int IUE_FLAG_USERMODIFY = 0x1000;
        private const int IUE_FLAG_DISABLEIM = 0x2000;
        internal const int IUE_FLAG_ACTIVEMASK = 0x0FFFFFFF;
        private const int IUE_FLAG_INCPWD = 0x10000000;
        internal const int IUE_FLAG_AUTHORIZED = 0x40000000;

        #endregion
    
        #region P/Invoke
        
        /// <summary>
        /// Each import that takes the user entry passes the IMAILUSERENTRY struct by ref, so the
        /// native side works on the caller's sUserInfo field itself rather than on a marshalled
        /// value returned separately.
        /// </summary>
        [DllImport("IMailsec.dll")]
        private static extern void SetLastLogin(ref IMAILUSERENTRY sUserInfo);

        /// <summary>
        /// LoadUser treats the return value as whether the named user was found in the given host
        /// and the struct filled.
        /// </summary>
        [DllImport("IMailsec.dll")]
        private static extern bool GetIMailUserEntry(ref IMAILUSERENTRY sUserInfo, ref IMAILHOSTINFO HostInfo, StringBuilder strUser);

        [DllImport("IMailsec.dll")]
        private static extern bool SetIMailUserEntry(ref IMAILUSERENTRY sUserInfo, ref IMAILHOSTINFO sHostInfo);

        [DllImport("IMailsec.dll")]
        private static extern bool DeleteIMailUserEntry(ref IMAILUSERENTRY sUserInfo, ref IMAILHOSTINFO sHostInfo);

        /// <summary>
        /// The existence check takes host and user as StringBuilder, so UserExists wraps both plain
        /// strings before calling.
        /// </summary>
        [DllImport("IMailsec.dll")]
        private static extern bool IMailUserExists(StringBuilder HostName, StringBuilder UserName);

        [DllImport("IMailsec.dll")]
        private static extern bool SetWebMsgOptions(ref IMAILUSERENTRY sUserInfo, ref IMAILHOSTINFO sHostInfo);
        
        #endregion
        
        #region Private members
        /// <summary>
        /// Set as soon as ReadXMLPreferences runs, whether or not a file was found or parsed. It
        /// blocks every later read for the lifetime of the object.
        /// </summary>
        bool bXMLLoaded = false;
        int nComposeStyle = 0;
        /// <summary>
        /// Starts with a backslash so it can be appended straight to the user directory path:
        /// D:\Mail\Users\ann gives D:\Mail\Users\ann\preferences.config.
        /// </summary>
        const string XMLFileName = @"\preferences.config";
        int nDeleteOptions = 0;
        /// <summary>
        /// Result of the last load attempt, exposed as IsUserLoaded.
        /// </summary>
        bool bUserLoaded = false;
        string strDomain;
        /// <summary>
        /// Address used to reach the domain's server. SetServerName computes it from strDomain, or
        /// a caller assigns it through Server.
        /// </summary>
        string strServer;
        string strUserName;
        /// <summary>
        /// The native account record that most properties read and write. Changes stay in memory
        /// until SaveUser passes it to SetIMailUserEntry. The field is public, so callers can also
        /// change it directly, bypassing property rules such as the password check.
        /// </summary>
        public IMAILUSERENTRY sUserInfo;

        /// <summary>
        /// These initial values are what the getters return before preferences are read. Once read,
        /// each one is replaced by the file's value or the domain default.
        /// </summary>
        bool bShowPreviewMessage = true; //Show preview message
        int nComposeIn = 1; //Specify message compose window size
        string strMsgCharSet = "UTF-8"; //Specify character set
        bool bIncludeOriginalForward = true; //Include original message when forwarding
        bool bIncludeAttachments = true;  //Include attachements
        bool bOriginalReply = true; //Include original message when replying
        bool bSaveToSent = true; //Save outgoing messages to Sent folder
        bool bAddRecipsAsContacts = true; //Automatically add recipients as contacts
        bool bEnableAutoSuggest = true; //Enable email address auto suggest
        bool bEnableUsageBar = true; //Show usage information
        bool bConfirmDelete = true; //Confirm deletion of messages, attachments, folders 

        #endregion

        /// <summary>
        /// Leaves domain, server and record empty. To fill them, set Domain and call LoadUser, or
        /// call the two-argument LoadUser.
        /// </summary>
        public UserData()
        {
        }

        /// <summary>
        /// Stores the domain only. Unlike the two-argument constructor and the Domain setter, it
        /// does not compute Server, which stays null until Domain is set or LoadUser(host, user)
        /// runs.
        /// </summary>
        public UserData(string strHost)
        {
            strDomain = strHost;
        }

        /// <summary>
        /// strServer is first set to the domain name and then replaced by an address. A virtual
        /// domain takes the default host's IPAddress; any other domain takes its own.
        /// </summary>
        private void SetServerName()
        {
            strServer = strDomain;
            DomainData Host = new DomainData(strDomain);
            if(Host != null)
            {
                if(Host.IsVirtual)
                {
                    DomainData BaseHost = new DomainData(IMailSystem.DefaultHost);
                    strServer = BaseHost.IPAddress;
                }
                else
                    strServer = Host.IPAddress;
            }
        }
        /// <summary>
        /// Sets the domain and server, then loads the user. A failed load does not throw, so
        /// callers must check IsUserLoaded afterwards.
        /// </summary>
        public UserData(string strHost, string strUser)
        { 
            strDomain = strHost;
            SetServerName();
            bUserLoaded = LoadUser(strUser);
        }
        
        /// <summary>
        /// Loads strUser in the current domain without recomputing Server. Preferences are read
        /// only on success, and only if this object never read them before. A second successful
        /// load on the same object therefore keeps the first user's preference values.
        /// </summary>
        public bool LoadUser(string strUser)
        {
            DomainData Host = new DomainData(strDomain);
            if (Host.IsDomainLoaded)
            {
                bUserLoaded = GetIMailUserEntry(ref sUserInfo, ref Host.sHostInfo, new StringBuilder(strUser));
                if (bUserLoaded)
                    ReadXMLPreferences();
                return bUserLoaded;
            }

            return false;
        }

        /// <summary>
        /// Same as LoadUser(strUser), except that it first switches to strHost and recomputes
        /// Server. Use it when one object is reused for a user in another domain.
        /// </summary>
        public bool LoadUser(string strHost, string strUser)
        {
            this.strDomain = strHost;
            SetServerName();
            DomainData Host = new DomainData(strDomain);

            // If the domain fails to load, the user counts as not loaded.
            bUserLoaded = Host.IsDomainLoaded && GetIMailUserEntry(ref sUserInfo, ref Host.sHostInfo, new StringBuilder(strUser));
            if(bUserLoaded)
                ReadXMLPreferences();
            return bUserLoaded;
        }
        
        /// <summary>
        /// Writes the in-memory record and the web options back through the native library, then
        /// rewrites preferences.config. When the domain fails to load, nothing is written and the
        /// result is false.
        /// </summary>
        public bool SaveUser()
        {
            DomainData Host = new DomainData(strDomain);

            if (Host.IsDomainLoaded)
            {
                // The web options and the preferences file are written even when the account entry
                // fails to save. The result is false when the entry or the preferences file fails.
                bool bSaved = SetIMailUserEntry(ref this.sUserInfo, ref Host.sHostInfo);
                SetWebMsgOptions(ref sUserInfo, ref Host.sHostInfo);
                return SaveXMLPreferences() && bSaved;
            
            }

            return false;
        }

        /// <summary>
        /// Records a login. SetLastLogin receives the struct by ref, and the whole struct is then
        /// saved, so any other pending change to sUserInfo is stored too. With an unloaded domain
        /// only the in-memory step happens. Any exception is swallowed.
        /// </summary>
        public void SetLastLogInTime()
        {
            try
            {
                DomainData Host = new DomainData(strDomain);
                SetLastLogin(ref sUserInfo); 
                if(Host.IsDomainLoaded)
                    SetIMailUserEntry(ref sUserInfo, ref Host.sHostInfo);
            }
            catch
            {}
        }
        /// <summary>
        /// The GetXMLValue overloads look up a child element by name under the useroptions node and
        /// fall back to the given default only when that element is absent. This string form
        /// returns the text as is, so an empty element yields "" rather than the default.
        /// </summary>
        private string GetXMLValue(string strValue, ref XmlNode list, string strDefault)
        {
            XmlNode xn;
            xn = list.SelectSingleNode(strValue);
            if(xn != null)
                return xn.InnerText;
            return strDefault;
        }
        /// <summary>
        /// Integer form: a missing element, or text that Int32.TryParse rejects, gives the default.
        /// For example "2" gives 2, while "two" or "" gives nDefault.
        /// </summary>
        private int GetXMLValue( string strValue, ref XmlNode list, int nDefault)
        {
            int nResult;
            XmlNode xn;
            xn = list.SelectSingleNode(strValue);
            if(xn != null)
            {
                if(!Int32.TryParse(xn.InnerText, out nResult))
                    return nDefault;
                
                return nResult;
            }
            return nDefault;
        }
        /// <summary>
        /// Boolean form: a present element is true only when its text is "true" in any case, so the
        /// "True" written by SaveXMLPreferences round-trips. "1", "yes" or an empty element give
        /// false, never the default.
        /// </summary>
        private bool GetXMLValue(string strValue, ref XmlNode list, bool bDefault)
        {
            XmlNode xn;
            xn = list.SelectSingleNode(strValue);
            if(xn != null)
                 return (String.Compare(xn.InnerText, "true", true) == 0);
            return bDefault;
        }

        /// <summary>
        /// Opposite leaning: a present element is false only when its text is "false" in any case.
        /// Anything else, including an empty element, gives true. Only enable_usagebar is read this
        /// way.
        /// </summary>
        private bool GetXMLValueWithTrueDefault(string strValue, ref XmlNode list, bool bDefault)
        {
            XmlNode xn;
            xn = list.SelectSingleNode(strValue);
            if(xn != null)
                 return (String.Compare(xn.InnerText, "false", true) != 0);
            return bDefault;
        }
        
        /// <summary>
        /// Fills the preference fields once per object. Values come from the useroptions element of
        /// preferences.config when the file exists, otherwise from the domain's web defaults.
        /// LoadUser, the IsUserLoaded setter, each preference setter and SaveXMLPreferences call
        /// it, and all rely on the guard to make repeat calls do nothing.
        /// </summary>
        public void ReadXMLPreferences()
        {
            // The path is built from sUserInfo.szUserDir directly rather than through the UserDir
            // property, so no default directory is derived here when the field is empty.
            string strFile = this.sUserInfo.szUserDir + XMLFileName; //already has the slash
            if(bXMLLoaded)
                return;
            
            bXMLLoaded = true; //now loaded, later settings will be ignored
            // DomainData is given "" rather than null when no domain was ever set.
            if(this.strDomain == null)
                this.strDomain = "";

            DomainData host = new DomainData(this.strDomain);
            
            // Any error, such as malformed XML, is swallowed, possibly after some fields are
            // already assigned. The guard is already set, so the read is not retried.
            try
            {
                if(File.Exists(strFile))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(strFile);
                    // Only the first useroptions element is used. If the file has none, the fields
                    // keep their current values instead of taking the domain defaults.
                    XmlNodeList tempList = doc.GetElementsByTagName("useroptions");
                    if (tempList.Count > 0)
                    {
                        XmlNode list = tempList[0];
                        
                        // Each setting falls back to the matching domain default only when its
                        // element is missing. A file lacking some elements therefore still gets
                        // domain values for those settings.
                        this.bShowPreviewMessage   = GetXMLValue("show_preview_message", ref list, host.DefaultWebShowPreview);
                        this.nComposeIn            = GetXMLValue("compose_in", ref list, (int)host.DefaultWebComposeIn);
                        this.nComposeStyle         = GetXMLValue("compose_style", ref list, (int)host.DefaultWebComposeSytle);
                        this.strMsgCharSet         = GetXMLValue("message_charset", ref list, host.DefaultWebMessageCharset);
                        this.bIncludeAttachments   = GetXMLValue("include_attachments", ref list, host.DefaultWebIncludeAttachment);
                        this.bIncludeOriginalForward = GetXMLValue("include_original_forward", ref list, host.DefaultWebIncludeOrigForward);
                        this.bOriginalReply            = GetXMLValue("include_original_reply", ref list, host.DefaultWebIncludeOriginalReply);
                        this.bSaveToSent            = GetXMLValue("save_to_sent_folder", ref list, host.DefaultWebSaveToSent);
                        this.bAddRecipsAsContacts  = GetXMLValue("add_recipients_as_contacts", ref list, host.DefaultWebAddRecipsAsContacts);
                        this.bEnableAutoSuggest    = GetXMLValue("enable_autosuggest", ref list, host.DefaultWebEnableAutoSuggest);
                        this.bEnableUsageBar       = GetXMLValueWithTrueDefault("enable_usagebar", ref list, host.DefaultWebEnableUsagebar);
                        this.nDeleteOptions        = GetXMLValue("delete_options", ref list, (int)host.DefaultWebDeleteOptions);
                        this.bConfirmDelete        = GetXMLValue("confirm_before_delete", ref list, host.DefaultWebConfirmBeforeDelete);
                    }
                }
                else
                {
                    //get the user domain settings.
                    this.bShowPreviewMessage = host.DefaultWebShowPreview;
                        this.nComposeIn = (int)host.DefaultWebComposeIn;
                        this.nComposeStyle = (int)host.DefaultWebComposeSytle;
                        this.strMsgCharSet = host.DefaultWebMessageCharset;
                        this.bIncludeAttachments = host.DefaultWebIncludeAttachment;
                        this.bIncludeOriginalForward = host.DefaultWebIncludeOrigForward;
                        this.bOriginalReply            = host.DefaultWebIncludeOriginalReply;
                        this.bSaveToSent = host.DefaultWebSaveToSent;
                        this.bAddRecipsAsContacts = host.DefaultWebAddRecipsAsContacts;
                        this.bEnableAutoSuggest = host.DefaultWebEnableAutoSuggest;
                        this.bEnableUsageBar = host.DefaultWebEnableUsagebar;
                        this.nDeleteOptions = (int)host.DefaultWebDeleteOptions;
                        this.bConfirmDelete = host.DefaultWebConfirmBeforeDelete;                
                }
            }
            catch
            {}
        }
            
        /// <summary>
        /// Writes every preference field to preferences.config in the user directory. Returns true
        /// only when the whole write completes.
        /// </summary>
        public bool SaveXMLPreferences()
        {
            string strFile = this.sUserInfo.szUserDir + XMLFileName;
            try
            {
                // Preferences never read or set are read first, from the file or the domain
                // defaults; then the existing file is deleted. If the write then fails, the user
                // is left with no preferences file and false is returned.
                if(!bXMLLoaded)
                    this.ReadXMLPreferences();
                if(File.Exists(strFile))
                    File.Delete(strFile);
                
                // A null encoding makes XmlTextWriter write UTF-8 and omit the encoding attribute.
                // The elements are written in a different order than they are read, which is
                // harmless because reading looks each element up by name.
                XmlTextWriter w = new XmlTextWriter(strFile, null);

                w.WriteStartDocument();
                w.WriteComment("Comment: These are the email settings for this particular user.");
                w.WriteStartElement("useroptions");
                // bool.ToString gives "True" or "False", and both boolean readers match these
                // ignoring case.
                w.WriteElementString("show_preview_message", this.bShowPreviewMessage.ToString());
                w.WriteElementString("compose_in", this.nComposeIn.ToString());
                w.WriteElementString("compose_style", this.nComposeStyle.ToString());
                w.WriteElementString("message_charset", this.strMsgCharSet);
                w.WriteElementString("include_original_forward", this.bIncludeOriginalForward.ToString());
                w.WriteElementString("include_attachments", this.bIncludeAttachments.ToString());
                w.WriteElementString("include_original_reply", this.bOriginalReply.ToString());
                w.WriteElementString("save_to_sent_folder", this.bSaveToSent.ToString());
                w.WriteElementString("add_recipients_as_contacts", this.bAddRecipsAsContacts.ToString());
                w.WriteElementString("enable_autosuggest", this.bEnableAutoSuggest.ToString());
                w.WriteElementString("enable_usagebar", this.bEnableUsageBar.ToString());
                w.WriteElementString("delete_options", this.nDeleteOptions.ToString());
                w.WriteElementString("confirm_before_delete", this.bConfirmDelete.ToString());
                w.WriteEndElement();
                w.WriteEndDocument();
                w.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Removes the account through the native library and, only when that succeeds, deletes the
        /// user directory tree. A failure to delete the directory is swallowed and does not change
        /// the true result.
        /// </summary>
        public bool DeleteUser()
        {
            bool bSuccess = false;
            DomainData Host = new DomainData(strDomain);
            
            if (Host.IsDomainLoaded)
            { 
                bSuccess = DeleteIMailUserEntry(ref sUserInfo, ref Host.sHostInfo);
                if (bSuccess)
                {
                    //Delete the user directory.
                    try
                    {
                        // If the record has no directory, UserDir derives one from the domain's
                        // top directory, and that derived path is what gets deleted.
                        DirectoryInfo uDir = new DirectoryInfo(UserDir);

                        if (uDir.Exists)
                            Directory.Delete(UserDir, true);
                    }
                    catch
                    {
                    }
                }
                return bSuccess;
            }

            return bSuccess;
        } 

        /// <summary>
        /// Static check that needs no loaded instance. Both names go straight to the native
        /// library.
        /// </summary>
        public static bool UserExists(string HostName, string UserName)
        {
            return IMailUserExists(new StringBuilder(HostName), new StringBuilder(UserName));
        }

        /// <summary>
        /// Guards the Info Mgr paths built from caller-supplied mailbox names: the full path must
        /// lie under the user directory. A name with ..\ segments resolves outside it and is
        /// refused. A path that GetFullPath rejects throws, and the catch turns that into false.
        /// </summary>
        private bool IsInUserDir(string strPath)
        {
            try
            {
                // The appended backslash, plus the check below, guarantees a trailing separator,
                // so a sibling directory that shares a prefix does not pass. With base
                // C:\Mail\Users\ann\, C:\Mail\Users\anne\x.inf fails and C:\Mail\Users\ann\x.inf
                // passes.
                string strBase = Path.GetFullPath(this.UserDir + '\\');
                if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    strBase += Path.DirectorySeparatorChar;
                // The comparison ignores case, as Windows paths do.
                return Path.GetFullPath(strPath).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        //Get/Set/Enable/Query Info Mgr
        public string GetInfoMgr(string strMbx)
        {
            // Every Info Mgr method normalizes the mailbox name the same way: lowercase it, map
            // "inbox" to "main", and cut everything from the first ".mbx" on. For example
            // "Work.MBX" becomes "work", giving UserDir\work.inf.
            string strTemp = strMbx.ToLower();

            if (strTemp == "inbox")
                strTemp = "main";

            int nIndx;
            nIndx = strTemp.IndexOf(".mbx");
            if (nIndx >= 0)
                strTemp = strTemp.Substring(0, nIndx);

            // .inf holds the enabled text and .old holds the same text while disabled. Both share
            // the directory and base name, so checking the .inf path covers both.
            string 
            sInfoMgr = this.UserDir + '\\' + strTemp + ".inf",
            sOldInfoMgr = this.UserDir + '\\' + strTemp + ".old";

            if (!IsInUserDir(sInfoMgr))
                return "";
            
            StringBuilder strText = new StringBuilder();


            try
            {
                StreamReader srStream;
                string strFile;

                // The enabled file wins when both exist, so the text is returned whether Info Mgr
                // is on or off.
                if (File.Exists(sInfoMgr))
                    strFile = sInfoMgr;
                else if (File.Exists(sOldInfoMgr))
                    strFile = sOldInfoMgr;
                else
                    return "";

                srStream = File.OpenText(strFile);

                // Lines are rejoined with CRLF, one after each line including the last, so a file
                // holding "Hi" returns "Hi\r\n". A read error returns whatever was collected so
                // far.
                while (!srStream.EndOfStream)
                {
                    strText.Append(srStream.ReadLine());
                    strText.Append("\r\n");
                }
                srStream.Close();
            }
            catch
            {}
            
            return strText.ToString();
            
        }

        /// <summary>
        /// Always writes the enabled .inf file and leaves any .old file as is. An empty value still
        /// creates an .inf, which makes IsInfoMgr true.
        /// </summary>
        public void SetInfoMgr(string strMbx, string value)
        {
            string strTemp = strMbx.ToLower();

            if (strTemp == "inbox")
                strTemp = "main";

            int nIndx;
            nIndx = strTemp.IndexOf(".mbx");
            if (nIndx >= 0)
                strTemp = strTemp.Substring(0, nIndx);

            string sInfoMgr = this.UserDir + '\\' + strTemp + ".inf";
            if (!IsInUserDir(sInfoMgr))
                return;
            try
            {
                StreamWriter swStream;

                // File.CreateText truncates an existing file, so the old text is fully replaced.
                // WriteLine then adds a trailing line break.
                swStream = File.CreateText(sInfoMgr);
                if (swStream != null)
                {
                    swStream.WriteLine(value);
                    swStream.Close();
                }
            }
            catch
            { }

        }

        /// <summary>
        /// Returns only the first line of the .fwd file, or of .oldfwd when disabled. An empty file
        /// yields null, because ReadLine returns null at end of stream. When neither file exists,
        /// or the path falls outside the user directory, the result is "".
        /// </summary>
        public string GetInfoMgrForward(string strMbx)
        {
            string strTemp = strMbx.ToLower();

            if (strTemp == "inbox")
                strTemp = "main";

            int nIndx;
            nIndx = strTemp.IndexOf(".mbx");
            if (nIndx >= 0)
                strTemp = strTemp.Substring(0, nIndx);

            string
            sInfoMgrFwd = this.UserDir + '\\' + strTemp + ".fwd",
            sOldInfoMgrFwd = this.UserDir + '\\' + strTemp + ".oldfwd";
            string strText ="";

            if (!IsInUserDir(sInfoMgrFwd))
                return strText;


            try
            {
                StreamReader srStream;
                string strFile;

                if (File.Exists(sInfoMgrFwd))
                    strFile = sInfoMgrFwd;
                else if (File.Exists(sOldInfoMgrFwd))
                    strFile = sOldInfoMgrFwd;
                else
                    return "";

                srStream = File.OpenText(strFile);
                strText = srStream.ReadLine();

                srStream.Close();
            }
            catch
            { }

            return strText;

        }

        /// <summary>
        /// The value is trimmed first. An empty result deletes the enabled .fwd file instead of
        /// writing one, and leaves any .oldfwd in place. Otherwise the .fwd file is replaced with
        /// the value plus a line break.
        /// </summary>
        public void SetInfoMgrForward(string strMbx, string value)
        {
            string strTemp = strMbx.ToLower();

            if (strTemp == "inbox")
                strTemp = "main";

            int nIndx;
            nIndx = strTemp.IndexOf(".mbx");
            if (nIndx >= 0)
                strTemp = strTemp.Substring(0, nIndx);

            string sInfoMgrFwd = this.UserDir + '\\' + strTemp + ".fwd";

            value = value.Trim();
            if (!IsInUserDir(sInfoMgrFwd))
                return;
            try
            {

                if (value.Length == 0)
                {
                    if (File.Exists(sInfoMgrFwd))
                        File.Delete(sInfoMgrFwd);

                    return;
                }

                StreamWriter swStream;

                swStream = File.CreateText(sInfoMgrFwd);
                if (swStream != null)
                {
                    swStream.WriteLine(value);
                    swStream.Close();
                }
            }
            catch
            { }

        }

        /// <summary>
        /// Reports only the enabled state: true when the .inf file exists. Text kept as .old while
        /// disabled reads as false.
        /// </summary>
        public bool IsInfoMgr(string strMbx)
        {
            string strTemp = strMbx.ToLower();

            if (strTemp == "inbox")
                strTemp = "main";

            int nIndx;
            nIndx = strTemp.IndexOf(".mbx");
            if (nIndx >= 0)
                strTemp = strTemp.Substring(0, nIndx);

            string sInfoMgr = this.UserDir + '\\' + strTemp + ".inf";

            if (!IsInUserDir(sInfoMgr))
                return false;

            if (File.Exists(sInfoMgr))
                return true;

            return false;

        }

        /// <summary>
        /// Switches Info Mgr by renaming files rather than editing their content. Enabling moves
        /// .old to .inf and .oldfwd to .fwd; disabling moves them back. Each pair is handled on its
        /// own, so the forward file can move while the text file stays.
        /// </summary>
        public void EnableInfoMgr(string strMbx, bool bEnable)
        {

            string strTemp = strMbx.ToLower();

            if (strTemp == "inbox")
                strTemp = "main";

            int nIndx;
            nIndx = strTemp.IndexOf(".mbx");
            if (nIndx >= 0)
                strTemp = strTemp.Substring(0, nIndx);
            //.inf == enabled
            //.old == disabled
            string sInfoMgr = this.UserDir + '\\' + strTemp + ".inf",
            sInfoMgrFwd = this.UserDir + '\\' + strTemp + ".fwd",
			sOldInfoMgr = this.UserDir + '\\' + strTemp + ".old",
			sOldInfoMgrFwd = this.UserDir + '\\' + strTemp + ".oldfwd";

            if (!IsInUserDir(sInfoMgr))
                return;
			
			if (bEnable)
            {
                //Delete the old ones - replace with the .old files
                try
                {
                    // On enable, a current .inf or .fwd file is removed first when an .old file
                    // replaces it, because File.Move throws if the target exists. Without an .old
                    // file the current one stays.
                    if (File.Exists(sInfoMgr) && File.Exists(sOldInfoMgr))
                        File.Delete(sInfoMgr);
                    if (File.Exists(sInfoMgrFwd) && File.Exists(sOldInfoMgrFwd))
                        File.Delete(sInfoMgrFwd);
                    // Example: with only work.old present, enabling leaves just work.inf. With
                    // work.inf present and no work.old, nothing changes.
                    if (File.Exists(sOldInfoMgr))
                        File.Move(sOldInfoMgr, sInfoMgr);
                    
                    if(File.Exists(sOldInfoMgrFwd))
                        File.Move(sOldInfoMgrFwd, sInfoMgrFwd);
                }
                catch
                { }
            }
            else
            {
                //Delete the .old - replace with the .inf and .fwd file
                try
                {
                    // On disable, stale .old files are cleared before the move for the same
                    // reason, and kept when there is no current file to move. A failure partway
                    // through is swallowed, which can leave the two pairs mixed.
                    if (File.Exists(sOldInfoMgr) && File.Exists(sInfoMgr))
                        File.Delete(sOldInfoMgr);
                    if(File.Exists(sOldInfoMgrFwd) && File.Exists(sInfoMgrFwd))
                        File.Delete(sOldInfoMgrFwd);

                    // Example: with work.inf and work.fwd present, disabling leaves work.old and
                    // work.oldfwd.
                    if(File.Exists(sInfoMgr))
                        File.Move(sInfoMgr, sOldInfoMgr);
                    if(File.Exists(sInfoMgrFwd))
                        File.Move(sInfoMgrFwd, sOldInfoMgrFwd);
                }
                catch
                { }

                // Runs after the renames and outside their try block. The .snt list is therefore
                // cleared on every disable, even when the renames failed or there was nothing to
                // move.
                this.InfoMgrClearRecipients(strMbx);
            }
        }
        /// <summary>
        /// Deletes the mailbox's .snt file, using the same name normalization and directory check
        /// as the other Info Mgr methods. A missing file or a delete error is ignored.
        /// </summary>
        public void InfoMgrClearRecipients(string strMbx)
        {
            string strTemp = strMbx.ToLower();

            if (strTemp == "inbox")
                strTemp = "main";

            int nIndx;
            nIndx = strTemp.IndexOf(".mbx");
            if (nIndx >= 0)
                strTemp = strTemp.Substring(0, nIndx);
            //.snt == recipients have been sent
            string sInfoMgr = this.UserDir + '\\' + strTemp + ".snt";
            if (!IsInUserDir(sInfoMgr))
                return;
            try
            {
                if (File.Exists(sInfoMgr))
                    File.Delete(sInfoMgr);
            }
            catch
            {}
        }

        /// <summary>
        /// Each call builds a new collection from the current user ID and domain strings. Later
        /// changes to Name or Domain do not alter the strings a returned collection was given.
        /// </summary>
        public RulesCollection GetRules()
        {
            return new RulesCollection(this.Name, this.strDomain);
        }

        public MailboxCollection GetMailboxes()
        {
            return new MailboxCollection(this.Name, this.strDomain);
        }
        
        #region Public Properties

        #region Preference Settings
        // Each setter first reads the preferences if they were not read yet, so a later save
        // keeps the value set and the others keep the file's or the domain's values.
        public bool ShowPreviewMessage 
        {
            // Getters never read preferences. Before a load or a setter call, they return the
            // field's initial value.
            get { return bShowPreviewMessage; }
            set { ReadXMLPreferences(); bShowPreviewMessage = value; } 
        }

        public int ComposeIn 
        {
            get { return nComposeIn; }
            set { ReadXMLPreferences(); nComposeIn = value; } 
        }
        public int ComposeStyle
        {
            get { return nComposeStyle; }
            set { ReadXMLPreferences(); nComposeStyle = value; }
        }

        public string MessageCharSet 
        {
            get { return strMsgCharSet; }
            set { ReadXMLPreferences(); strMsgCharSet = value; } 
        }

        public bool IncludeOriginalForward 
        {
            get { return bIncludeOriginalForward; }
            set { ReadXMLPreferences(); bIncludeOriginalForward = value; } 
        }

        public bool IncludeAttachments
        {
            get { return bIncludeAttachments; }
            set { ReadXMLPreferences(); bIncludeAttachments = value; }
        }
        public bool OriginalReply
        {
            get { return bOriginalReply; }
            set { ReadXMLPreferences(); bOriginalReply = value; }

        }
        public bool SaveToSent
        {
            get { return bSaveToSent; }
            set { ReadXMLPreferences(); bSaveToSent = value; }
        }

        public bool AddRecipsAsContacts 
        {
            get { return bAddRecipsAsContacts; }
            set { ReadXMLPreferences(); bAddRecipsAsContacts = value; } 
        }

        public bool EnableAutoSuggest 
        {
            get { return bEnableAutoSuggest; }
            set { ReadXMLPreferences(); bEnableAutoSuggest = value; } 
        }

        public bool EnableUsageBar 
        {
            get { return bEnableUsageBar; }
            set { ReadXMLPreferences(); bEnableUsageBar = value; } 
        }

        public int DeleteOptions    
        {
            get { return nDeleteOptions; }
            set { ReadXMLPreferences(); nDeleteOptions = value; } 
        }
        

        public bool ConfirmDelete 
        {
            get { return bConfirmDelete; }
            set { ReadXMLPreferences(); bConfirmDelete = value; } 
        }

        #endregion 

        /// <summary>
        /// Name and UserID both map to szUserID, so setting either renames the record in memory.
        /// UserDir may already have cached a path built from the old ID.
        /// </summary>
        public string Name
        {
            get {return sUserInfo.szUserID;}
            set {sUserInfo.szUserID = value;}
        }

        public bool IsUserLoaded
        {
            get {return bUserLoaded;}
            // Setting true reads preferences, subject to the once-only guard. Setting false
            // changes only the flag.
            set 
            {
                 bUserLoaded = value;
                if (bUserLoaded) //Read the preferences here
                    ReadXMLPreferences();
            }
        }

        public string Domain
        {
            get { return this.strDomain; }
            // Changing the domain recomputes Server, discarding any value set through Server.
            set 
            { 
                this.strDomain = value;
                SetServerName();
            }
        }
        
        /// <summary>
        /// Can be set by hand. The next Domain set, or the next two-argument LoadUser, replaces it.
        /// </summary>
        public string Server
        {
            get { return this.strServer; }
            set {this.strServer = value;}
        }

        public string UserID
        {
            get { return sUserInfo.szUserID; }
            set { this.sUserInfo.szUserID = value; }
        }
        
        public string Password
        {
            get { return sUserInfo.szPassword; }
            // A new password is dropped silently while the no-change-password flag is set. A
            // caller that both allows change and sets a password must set AllowPassChange, or
            // clear DisablePasswordChange, first.
            set 
            {
                if (this.AllowPassChange)
                    sUserInfo.szPassword = value;
            }
        }

        public string FullName
        {
            get { return sUserInfo.szFullName; }
            set { sUserInfo.szFullName = value; }
        }

        public string Reserve
        {
            get { return sUserInfo.szReserve; }
            set { sUserInfo.szReserve = value; }
        }

        /// <summary>
        /// Alias for UserDir, including its derived default.
        /// </summary>
        public string TopDirectory
        {
            get { return UserDir; }
            set { UserDir = value; }
            
        }

        public string UserDir
        {
            // When the record has no directory, one is derived from the domain's TopDir and cached
            // in szUserDir, so the next SaveUser stores it too. For example, TopDir D:\Mail and ID
            // ann give D:\Mail\Users\ann. If the ID is empty at that moment, the cached path ends
            // in \Users\ and is kept until reassigned.
            get
            {
                if (sUserInfo.szUserDir == null || sUserInfo.szUserDir.Length == 0)
                {
                    DomainData host = new DomainData(strDomain);

                    if(host != null)
                        sUserInfo.szUserDir = host.TopDir + "\\Users\\" + sUserInfo.szUserID;
                    else
                        sUserInfo.szUserDir = "";
                }
                return sUserInfo.szUserDir;
            }
            // Setting a directory stops the derivation. ReadXMLPreferences and every file-based
            // property use whatever value is stored here.
            set { sUserInfo.szUserDir = value; }
        }

        public string MailAddress
        {
            get { return sUserInfo.szMailAddr; }
            set { sUserInfo.szMailAddr = value; }
        }

        public string DefaultView
        {
            get { return sUserInfo.szDefaultView; }
            set { sUserInfo.szDefaultView = value; }
        }

        public string DefaultCalName
        {
            get { return sUserInfo.szDefCalName; }
            set { sUserInfo.szDefCalName = value; }
        }

        public string TimeZone
        {
            get { return sUserInfo.szTimeZone; }
            set { sUserInfo.szTimeZone = value; }
        }

        public string AltWGSID
        {
            get { return sUserInfo.szAltWGSID; }
            set { sUserInfo.szAltWGSID = value; }
        }

        /// <summary>
        /// The uint properties from here on pass straight through to fields of sUserInfo with no
        /// range checks. Their values take effect only after SaveUser.
        /// </summary>
        public uint MaxMessages 
        {
            get { return sUserInfo.dwMaxMsgs; }
            set { sUserInfo.dwMaxMsgs = value; }
        }

        public uint MaxSize 
        {
            get { return sUserInfo.dwMaxSize; }
            set { sUserInfo.dwMaxSize = value; }
        }

        public uint MessageCount
        {
            get { return sUserInfo.dwMsgCount; }
            set { sUserInfo.dwMsgCount = value; }
        }

        public uint UIDL
        {
            get { return sUserInfo.dwUIDL; }
            set { sUserInfo.dwUIDL = value; }
        }

        public uint Type
        {
            get { return sUserInfo.nType; }
            set { sUserInfo.nType = value; }
        }
        public int UserFlags
        {
            get { return sUserInfo.nFlags; }
            set { sUserInfo.nFlags = value; }
        }
        public uint NumTries
        {
            get { return sUserInfo.dwNumTries; }
            set { sUserInfo.dwNumTries = value; }
        }

        public uint AttemptTime
        {
            get { return sUserInfo.dwAttemptTime; }
            set { sUserInfo.dwAttemptTime = value; }
        }

        public uint NumTimesSuspend
        {
            get { return sUserInfo.dwNumTimesSuspended; }
            set { sUserInfo.dwNumTimesSuspended = value; }
        }

        public uint LastLogin
        {
            get { return sUserInfo.dwLastLogin; }
            set { sUserInfo.dwLastLogin = value; }
        }

        public uint Suspended
        {
            get { return sUserInfo.dwSuspendUserAccount; }
            set { sUserInfo.dwSuspendUserAccount = value; }
        }
        
        #region Preferences
        /// <summary>
        /// Alias for CalEnable.
        /// </summary>
        public bool EnableWebCalendaring
        {
            get { return CalEnable;}
            set { CalEnable = value; }
        }
        
        public bool CalEnable
        {
            // Only the value 1 reads as enabled, so for example 2 reads false. The setter stores
            // only 0 or 1.
            get { return (sUserInfo.dwICalEnable == 1); }
            set 
            { 
                if(value) sUserInfo.dwICalEnable = 1;
                else sUserInfo.dwICalEnable = 0;
            }
        }

        /// <summary>
        /// Stored as given; unlike CalEnable, no 0 or 1 form is enforced.
        /// </summary>
        public uint SpellEnable
        {
            get { return sUserInfo.dwSpellEnable; }
            set { sUserInfo.dwSpellEnable = value; }
        }

        public uint NumSuggestions
        {
            get { return sUserInfo.dwNoOfSuggestions; }
            set { sUserInfo.dwNoOfSuggestions = value; }
        }

        public uint Depth
        {
            get { return sUserInfo.dwDepth; }
            set { sUserInfo.dwDepth = value; }
        }

        public uint Options
        {
            get { return sUserInfo.dwOptions; }
            set { sUserInfo.dwOptions = value; }
        }

        public uint SpellCheck
        {
            get { return sUserInfo.dwSpellChecking; }
            set { sUserInfo.dwSpellChecking = value; }
        }

        public uint PreviewSize
        {
            get { return sUserInfo.dwPreviewSize; }
            set { sUserInfo.dwPreviewSize = value; }
        }

        public uint DisplayCompleteTasks
        {
            get { return sUserInfo.dwDisplayCompletedTasks; }
            set { sUserInfo.dwDisplayCompletedTasks = value; }
        }

        public uint EntryGranularity
        {
            get { return sUserInfo.dwEntryGranularity; }
            set { sUserInfo.dwEntryGranularity = value; }
        }

        public uint StartTime
        {
            get { return sUserInfo.dwStartTime; }
            set { sUserInfo.dwStartTime = value; }
        }

        public uint EndTime
        {
            get { return sUserInfo.dwEndTime; }
            set { sUserInfo.dwEndTime = value; }
        }

        public uint MaxEventsToDisplay
        {
            get { return sUserInfo.dwMaxEventsToDisplay; }
            set { sUserInfo.dwMaxEventsToDisplay = value; }
        }

        public uint MaxTasksToDisplay
        {
            get { return sUserInfo.dwMaxTasksToDisplay; }
            set { sUserInfo.dwMaxTasksToDisplay = value; }
        }

        public uint MaxNotesToDisplay
        {
            get { return sUserInfo.dwMaxNotesToDisplay; }
            set { sUserInfo.dwMaxNotesToDisplay = value; }
        }

        public uint MaxDailyRecurCount
        {
            get { return sUserInfo.dwMaxDailyRecurCount; }
            set { sUserInfo.dwMaxDailyRecurCount = value; }
        }

        public uint MaxWeeklyRecurCount
        {
            get { return sUserInfo.dwMaxWeeklyRecurCount; }
            set { sUserInfo.dwMaxWeeklyRecurCount = value; }
        }

        public uint MaxMonthlyRecurCount
        {
            get { return sUserInfo.dwMaxMonthlyRecurCount; }
            set { sUserInfo.dwMaxMonthlyRecurCount = value; }
        }

        public uint MaxYearlyRecurCount
        {
            get { return sUserInfo.dwMaxYearlyRecurCount; }
            set { sUserInfo.dwMaxYearlyRecurCount = value; }
        }

        public uint HoursClock
        {
            get { return sUserInfo.dwHoursClock; }
            set { sUserInfo.dwHoursClock = value; }
        }

        public uint MaxSearchResultsPerPage
        {
            get { return sUserInfo.dwMaxNoOfSearchResultsPerPage; }
            set { sUserInfo.dwMaxNoOfSearchResultsPerPage = value; }
        }

        public uint MaxEventTitleLength
        {
            get { return sUserInfo.dwMaxEventTitleLength; }
            set { sUserInfo.dwMaxEventTitleLength = value; }
        }

        public uint MaxTaskTitleLength
        {
            get { return sUserInfo.dwMaxTaskTitleLength; }
            set { sUserInfo.dwMaxTaskTitleLength = value; }
        }

        public uint StartDay
        {
            get { return sUserInfo.dwStartDay; }
            set { sUserInfo.dwStartDay = value; }
        }

        public uint NumNotify
        {
            get { return sUserInfo.dwNumNotify; }
            set { sUserInfo.dwNumNotify = value; }
        }

        public uint LastNofity
        {
            get { return sUserInfo.dwLastNotify; }
            set { sUserInfo.dwLastNotify = value; }
        }

        public bool Initialized
        {
            get { return sUserInfo.bInitialized; }
            set { sUserInfo.bInitialized = value; }
        }

        public uint EnableAltWGSID
        {
            get { return sUserInfo.dwEnableAltWGSID; }
            set { sUserInfo.dwEnableAltWGSID = value; }
        }
        #endregion
        
        /// <summary>
        /// Each flag property sets or clears one bit and leaves every other bit of nFlags alone.
        /// For example, nFlags 0x81 becomes 0x281 when SysAdmin is set to true.
        /// </summary>
        public bool SysAdmin
        {
            get { return (sUserInfo.nFlags & IUE_FLAG_SADM) == IUE_FLAG_SADM; }
            set 
            { 
                if (value)
                    sUserInfo.nFlags |= IUE_FLAG_SADM;
                else
                    sUserInfo.nFlags &= ~IUE_FLAG_SADM;
            }
        }

        /// <summary>
        /// Alias for WebAccess.
        /// </summary>
        public bool EnableWebAccess
        {
            get { return this.WebAccess; }
            set { this.WebAccess = value; }
        }
        public bool WebAccess
        {
            get { return (sUserInfo.nFlags & IUE_FLAG_WEB) == IUE_FLAG_WEB; }
            set 
            { 
                if(value)
                    sUserInfo.nFlags |= IUE_FLAG_WEB;
                else
                    sUserInfo.nFlags &= ~IUE_FLAG_WEB;
            }

        }

        public bool DomainAdmin
        {
            get { return (sUserInfo.nFlags & IUE_FLAG_ADMIN) == IUE_FLAG_ADMIN; }
            set { if (value) sUserInfo.nFlags |= IUE_FLAG_ADMIN; else sUserInfo.nFlags &= ~IUE_FLAG_ADMIN; }
        }
        public bool ListAdmin
        {
            get { return (sUserInfo.nFlags & IUE_FLAG_LADM) == IUE_FLAG_LADM; }
            set { if (value) sUserInfo.nFlags |= IUE_FLAG_LADM; else sUserInfo.nFlags &= ~IUE_FLAG_LADM; }
        }
        
        /// <summary>
        /// Read-only and not stored in the record. It scans every list subkey under the domain's
        /// _lists key in HKEY_LOCAL_MACHINE and returns true on the first one whose Administrator
        /// value matches the user ID, ignoring case. The registry is read on each access, and any
        /// error, such as missing access rights, gives false.
        /// </summary>
        public bool ListOwner
        {
            get
            {
                RegistryKey reg = null;
                RegistryKey regKey = null;

                try
                {
                    // The domain name becomes part of the key path, so strDomain must be set for
                    // the domain's lists to be found.
                    String strKey = "Software\\Priveren\\IMail\\Domains\\" + this.strDomain + "\\_lists";

                    regKey = Registry.LocalMachine.OpenSubKey(strKey);
                    if (regKey != null)
                    {
                        string[] strNames = regKey.GetSubKeyNames();
                        // Each list subkey is opened by its full path from HKEY_LOCAL_MACHINE and
                        // closed before the next one, so at most two keys are open at once.
                        foreach (string name in strNames)
                        {
                            reg = Registry.LocalMachine.OpenSubKey(strKey + "\\" + name);
                            if (reg != null)
                            {
                                // A list key without an Administrator value reads as "".
                                string strAdmin = reg.GetValue("Administrator", "").ToString();
                                if (String.Compare(strAdmin, this.sUserInfo.szUserID, true) == 0)
                                {
                                    // Both keys are closed before the early return, because the
                                    // return skips the closes below.
                                    reg.Close();
                                    regKey.Close();
                                    return true;
                                }
                                reg.Close();
                            }
                        }
                    }
                    regKey.Close();
                }
                catch
                {
                    if (reg != null)
                        reg.Close();

                    if (regKey != null)
                        regKey.Close();
                }
                return false;

            }
            
           
        }

        public bool Disabled        
        {
            get { return (sUserInfo.nFlags & IUE_FLAG_NOACTIVE) == IUE_FLAG_NOACTIVE; }
            set { if (value) sUserInfo.nFlags |= IUE_FLAG_NOACTIVE; else sUserInfo.nFlags &= ~IUE_FLAG_NOACTIVE; }
        }
        /// <summary>
        /// Inverted alias for AllowPassChange.
        /// </summary>
        public bool DisablePasswordChange
        {
            get { return !this.AllowPassChange;}
            set { this.AllowPassChange = !value; }
        }
        public bool AllowPassChange
        {
            get { return (sUserInfo.nFlags & IUE_FLAG_NOCHGPASS) != IUE_FLAG_NOCHGPASS; }
            // Allowing clears the bit and forbidding sets it. For example, AllowPassChange = false
            // on nFlags 0 gives 0x4.
            set { if (value) sUserInfo.nFlags &= ~IUE_FLAG_NOCHGPASS; else sUserInfo.nFlags |= IUE_FLAG_NOCHGPASS; }
        }
        public bool AllowInfoAccess
        {
            get { return (sUserInfo.nFlags & IUE_FLAG_NOFINGER) != IUE_FLAG_NOFINGER; }
            set { if (value) sUserInfo.nFlags &= ~IUE_FLAG_NOFINGER; else sUserInfo.nFlags |= IUE_FLAG_NOFINGER; }
        }
        /// <summary>
        /// Backed by the USERMODIFY bit.
        /// </summary>
        public bool AllowModifyLDAP
        {
            get { return (sUserInfo.nFlags & IUE_FLAG_USERMODIFY) != IUE_FLAG_USERMODIFY; }
            set { if (value) sUserInfo.nFlags &= ~IUE_FLAG_USERMODIFY; else sUserInfo.nFlags |= IUE_FLAG_USERMODIFY; }
        }
        public bool AllowIM
        { 
            get { return (sUserInfo.nFlags & IUE_FLAG_DISABLEIM) != IUE_FLAG_DISABLEIM; }
            set { if (value) sUserInfo.nFlags &= ~IUE_FLAG_DISABLEIM; else sUserInfo.nFlags |= IUE_FLAG_DISABLEIM; }
        }

        #region Vacation Messages
        /// <summary>
        /// Deletes vacation.snt in the user directory. A missing file or a delete failure is
        /// ignored.
        /// </summary>
        public void DeleteVacationRecipients()
        { 
                    string 
                    sRecipient = this.UserDir + '\\' + "vacation.snt";
                    try
                    {
                        if(File.Exists(sRecipient))
                            File.Delete(sRecipient);
                    }
                    catch
                    {}

        }
        /// <summary>
        /// The on/off state is whether vacation.ima exists. While vacation is off, vacation.bak
        /// holds the message.
        /// </summary>
        public bool VacationEnabled
        {
            get
            {
                string sVacaMsg = this.UserDir + '\\' + "vacation.ima";

                if (File.Exists(sVacaMsg))
                    return true;

                return false;
            }

            set
            {
                string sVacaActive = this.UserDir + '\\' + "vacation.ima";
                string sVacaBak = this.UserDir + '\\' + "vacation.bak";

                if (value)
                {
                    //Make it Active
                    try
                    {
                        // Enabling restores the backup only when no active file exists. If both
                        // files exist, the active one is kept and the .bak stays.
                        if(!File.Exists(sVacaActive) && File.Exists(sVacaBak))
                            File.Move(sVacaBak, sVacaActive);
                    }
                    catch
                    { }
                }
                else
                {
                    //Make it Inactive
                    try
                    {
                        // Disabling replaces any older backup with the active message, then clears
                        // the recipient list. The existing .bak is deleted even when there is no
                        // active file to take its place.
                        if(File.Exists(sVacaBak))
                            File.Delete(sVacaBak);
                        if(File.Exists(sVacaActive))
                            File.Move(sVacaActive, sVacaBak);
                        this.DeleteVacationRecipients();
                    }
                    catch
                    { }
                }

            }
        }

        /// <summary>
        /// Returns the active text, or the backup when vacation is off, with CRLF after each line.
        /// The message therefore shows whatever the on/off state is.
        /// </summary>
        public string VacationMessage
        {
            get
            {
                StringBuilder Text = new StringBuilder();
                try
                {
                    string
                    sVacaActive = this.UserDir + '\\' + "vacation.ima",
                    sVacaBak = this.UserDir + '\\' + "vacation.bak";

                    StreamReader srIn;
                    if(File.Exists(sVacaActive))
                        srIn = File.OpenText(sVacaActive);
                    else
                        if(File.Exists(sVacaBak))
                            srIn = File.OpenText(sVacaBak);
                        else
                            return "";
                    
                    while(!srIn.EndOfStream)
                    {
                        Text.Append(srIn.ReadLine());
                        Text.Append("\r\n");
                    }
                    srIn.Close();
                }
                catch
                { }
                
                return Text.ToString();
            }

            // The value is trimmed. A non-empty value is written to vacation.ima, which also turns
            // vacation on. An empty value deletes the active file, turning vacation off while any
            // .bak stays. The user directory is created first if it is missing.
            set
            {
                string sVacaMsg = this.UserDir + '\\' + "vacation.ima";

                value = value.Trim();
                try
                {
                    //We first want to make sure the Vacation folder exist
                    //Otherwise the file can't be created
                    DirectoryInfo uDir = new DirectoryInfo(this.UserDir);
                    if(!uDir.Exists)
                        Directory.CreateDirectory(UserDir);

                    if (value.Length > 0)
                    {

                        
                        StreamWriter swOut = File.CreateText(sVacaMsg);
                        swOut.WriteLine(value);
                        swOut.Close();
                    }
                    else
                        if(File.Exists(sVacaMsg))
                            File.Delete(sVacaMsg);
                }
                catch
                { }
            }
        }


        #endregion
        
        /// <summary>
        /// Stored in signature.txt in the user directory. A missing file reads as "".
        /// </summary>
        public string Signature
        {
            get
            {
                StringBuilder Text = new StringBuilder();
                try
                {
                    string
                        sSigFile = this.UserDir + '\\' + "signature.txt";

                    if (File.Exists(sSigFile))
                    {
                        StreamReader srIn;
                        srIn = File.OpenText(sSigFile);
                        // Reading adds CRLF after each line, so a saved "Thanks" comes back as
                        // "Thanks\r\n".
                        while (!srIn.EndOfStream)
                        {
                            Text.Append(srIn.ReadLine());
                            Text.Append("\r\n");
                        }
                        srIn.Close();
                    }
                }
                catch
                { }

                return Text.ToString();
            }

            // Unlike the vacation and forward setters, this one does not trim the value and writes
            // it with Write, so no line break is added. It does not create the user directory, and
            // any write failure is swallowed. An empty value deletes the file.
            set
            {
                string sSigFile = this.UserDir + '\\' + "signature.txt";

                try
                {
                    if (value.Length > 0)
                    {
                        StreamWriter swOut = new StreamWriter(sSigFile);
                        swOut.Write(value);
                        swOut.Flush();
                        swOut.Close();
                    }
                    else
                        if (File.Exists(sSigFile))
                            File.Delete(sSigFile);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Returns only the first line of forward.ima. An empty file gives null from ReadLine.
        /// </summary>
        public string Forward
        {
            get
            {
                string strText = "";
                try
                {
                   
                    string strFwdFile = this.UserDir + '\\' + "forward.ima";
                    if (!File.Exists(strFwdFile))
                        return "";
                    
                    StreamReader sr;
                    sr = File.OpenText(strFwdFile);
                    strText = sr.ReadLine();
                    sr.Close();
                }
                catch
                {
                }
                return strText;
            }

            // The value is trimmed. An empty value deletes forward.ima; otherwise the file is
            // replaced with the value and a line break, and the user directory is created when
            // needed.
            set
            {
                string strFwdFile = this.UserDir + '\\' + "forward.ima";
                value = value.Trim();
                try
                {
                    DirectoryInfo uDir = new DirectoryInfo(this.UserDir);
                    if (!uDir.Exists)
                        Directory.CreateDirectory(this.UserDir);
                    if (value.Length > 0)
                    {
                        StreamWriter sw = File.CreateText(strFwdFile);
                        if (sw != null)
                        {
                            sw.WriteLine(value);
                            sw.Close();
                        }
                    }
                    else
                        if (File.Exists(strFwdFile))
                            File.Delete(strFwdFile);

                }
                catch
                { }
            }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders by user ID ignoring case, so "alice" comes before "Bob". An argument that is not
        /// a UserData makes the cast throw InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            UserData U = (UserData)obj;
            return String.Compare(this.sUserInfo.szUserID, U.UserID, true);
        }

        #endregion
    }
}
