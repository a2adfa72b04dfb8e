/*
 * Represents one mailing list of a host by reading and writing its settings across three stores:
 * values under a per-host registry key, text files in the list's folder under the host's top
 * directory, and a shared lists.txt index of list titles. The constructor that takes host and list
 * calls Load, which fills the fields; callers change properties in memory and call Save, which
 * writes everything back, rewrites the index and saves two Alias objects. Load does not read
 * subscriber and digest addresses: the first member access runs LoadUsers, and Save rewrites the
 * address files only after that has happened. Both address arrays are kept sorted so lookups can
 * use binary search, and ReLoad rereads the settings and drops the in-memory addresses.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Collections;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace IMailAPI_NET
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets code in another application domain use an instance
    /// through a proxy, so its calls run against the instance where it was created.
    /// </summary>
    public class List : MarshalByRefObject
    {
        /// <summary>
        /// Native existence check, reached only through the static ListExists; no field of this
        /// class feeds into it.
        /// </summary>
        [DllImport("IMailsec.dll")]
        private static extern bool IMailListExists(string HostName,
                                                   string List);

        /// <summary>
        /// Leaves name and host null, so Load and Save return at once until the Name and HostName
        /// setters have both been given values.
        /// </summary>
        public List()
        {
        }

        /// <summary>
        /// Sets the host before the name and then loads; if the list's registry key is missing,
        /// Load returns early and the object keeps its empty defaults, with null file paths and no
        /// aliases.
        /// </summary>
        public List(string strHost,
                    string strList)
        {
            this.strHost = strHost;
            strName = strList;
            Load();
        }

        /// <summary>
        /// Full path that includes the HKEY_LOCAL_MACHINE root, for the static Registry.GetValue
        /// and Registry.SetValue; KeyStart + host + KeyEnd + "\\" + list names the same key that
        /// HiveStart builds relative to the hive.
        /// </summary>
        string KeyStart = "HKEY_LOCAL_MACHINE\\software\\priveren\\imail\\domains\\";
        string KeyEnd = "\\_lists";

        /// <summary>
        /// Same path without the root, for OpenSubKey and CreateSubKey on Registry.LocalMachine,
        /// which take paths relative to that hive.
        /// </summary>
        string HiveStart = "software\\priveren\\imail\\domains\\";

        /// <summary>
        /// Message texts are held in memory as whole strings; Load fills each from its own file and
        /// Save writes it back, so a change made through a property reaches disk only on Save.
        /// </summary>
        private string strDigestHeader = "";
        private string strDigestTrailer = "";
        private string strDigestSeparator = "";

        private string strHeader = "";
        private string strTrailer = "";

        private string strSubject = "";

        private string strHelp = "";

        private string strSubscribeMsg = "";

        private string strPosters = "";

        private string strKill = "";

        private string strAdmin = "";

        /// <summary>
        /// Schedule fields stay as the strings stored in the registry; the int properties Day,
        /// Hour, Minute, Month and Year parse them on read and format them on write.
        /// </summary>
        private string strAMPM = "";

        private string strDay = "";

        private string strDigestMailbox = "";

        private string strDigestSubject = "";

        private string strHour = "";

        private string strLastProcessingTime = "";

        private string strMinute = "";

        private string strMonth = "";

        private string strOtherPeriodicity = "";
        
        private string strPassword = "";

        private string strPeriodicity = "";

        private string strYear = "";

        private string strTitle = "";
        
        /// <summary>
        /// Unlike the other strings these start as null, and a null in either makes Load and Save
        /// return at once.
        /// </summary>
        private string strName;
        private string strHost;
        private string strOwner = "";
        /// <summary>
        /// Built by Load, or by Save when Load never built them; Save copies the owner text into
        /// OwnerAlias before saving both.
        /// </summary>
        private Alias OwnerAlias;
        private Alias ProgramAlias;

        /// <summary>
        /// Filled lazily by LoadUsers, null before that and again after ReLoad; each holds UserInfo
        /// items kept sorted by address so BinarySearch works.
        /// </summary>
        private ArrayList UserArray;
        private ArrayList DigestArray;
        /// <summary>
        /// Set by LoadUsers; Save rewrites users.lst, users.txt and digest.lst only while this is
        /// true, so a list whose members were never read keeps those files untouched.
        /// </summary>
        private bool bUsersLoaded;

        /// <summary>
        /// Full paths into the list's folder, set by Load, by Save when it builds the aliases, and
        /// partly by the Name and HostName setters; LoadUsers passes them to File.Exists, which
        /// reports false for a null path, so an unset path loads as an empty list.
        /// </summary>
        private string strAddressFile;
        private string strNamesFile;
        private string strDigestFile;
        private string strHeaderFile;
        private string strTrailerFile;
        private string strSubjectFile;
        private string strDirectory;
        private string strKillFile;
        private string strPostersFile;
        private string strSubscribeFile;
        private string strHelpFile;
        private string strDigestHeaderFile;
        private string strDigestTrailerFile;
        private string strDigestSeparatorFile;

        /// <summary>
        /// Each flag is a DWORD in the registry; Load treats only the value 1 as true, so 0, 2 or
        /// any other number reads as false.
        /// </summary>
        private bool bDisableListCommand;
        private bool bEnableAuthPosters;
        private bool bEnableDigest;
        private bool bEnableDigestHeader;
        private bool bEnableDigestSeparator;
        private bool bEnableDigestTrailer;
        private bool bEnableHeader;
        private bool bEnableHeadersTrailersDigestPosting;
        private bool bEnableSubjectMods;
        private bool bEnableSubjectUnsubs;
        private bool bEnableTrailer;
        private bool bPrivateList;
        private bool bReplyToList;
        private bool bStripNonTextAtt;
        private bool bUsePassword;

        /// <summary>
        /// nLimit backs MaxSize, nRestricted backs Restricted and the three PostBy properties, and
        /// nSplit backs Split; each is 0 when the registry has no value.
        /// </summary>
        private int nLimit;
        private int nRestricted;
        private int nSplit;
        
        /// <summary>
        /// Rereads settings first, then clears the address arrays so the next member access runs
        /// LoadUsers again; unsaved member changes are lost. If the key is gone, Load returns early
        /// and the property fields keep their current values.
        /// </summary>
        public void ReLoad()
        {
            Load();
            bUsersLoaded = false;
            UserArray=null;
            DigestArray=null;
        }

        /// <summary>
        /// Builds a new collection on each call from rules.ima in the list folder; if strDirectory
        /// was never set, the concatenation yields just "\rules.ima".
        /// </summary>
        public RulesCollection GetRules()
        {
            return new RulesCollection(strDirectory + "\\rules.ima");
        }

        /// <summary>
        /// Works in a fixed order: confirm that the registry key exists, build the aliases and file
        /// paths from the host's top directory, read each registry value with a default, load each
        /// text file, then look up the title in lists.txt. An exception at any step stops the rest
        /// and leaves the fields partly updated.
        /// </summary>
        private void Load()
        {
            if (strName == null || strHost == null)
                return;
                
            string strKey;
            // Relative key for the list; for example, host example.com and list news end with
            // "\domains\example.com\_lists\news".
            strKey=HiveStart+strHost+KeyEnd+"\\"+strName;

            RegistryKey HiveKey;
            // The key is opened read-only just to test that the list exists, and it is closed at
            // once because the values are read through Registry.GetValue with the full path.
            HiveKey=Registry.LocalMachine.OpenSubKey(strKey);
            if (HiveKey==null)
                return;
            HiveKey.Close();

            // Supplies TopDir, the root under which every list of the host has a folder
            // lists\<name>.
            DomainData DD=new DomainData(strHost);

            if (DD==null)
                return;

            // The owner alias is named after the list with "-owner" appended, for example
            // news-owner, and its string form becomes the Owner property.
            OwnerAlias = new Alias(strName+"-owner", strHost);

            ProgramAlias = new Alias(strName, strHost);

            if (OwnerAlias != null)
            {
                strOwner = OwnerAlias.ToString();
            }

            strAddressFile=DD.TopDir+"\\lists\\"+strName+"\\users.lst";
            strNamesFile=DD.TopDir+"\\lists\\"+strName+"\\users.txt";
            strDigestFile=DD.TopDir+"\\lists\\"+strName+"\\digest.lst";
            strHeaderFile=DD.TopDir+"\\lists\\"+strName+"\\header.txt";
            strTrailerFile=DD.TopDir+"\\lists\\"+strName+"\\trailer.txt";
            strSubjectFile=DD.TopDir+"\\lists\\"+strName+"\\subject.txt";
            strHelpFile=DD.TopDir+"\\lists\\"+strName+"\\help.txt";
            strSubscribeFile=DD.TopDir+"\\lists\\"+strName+"\\subscrib.txt";
            strPostersFile = DD.TopDir + "\\lists\\" + strName + "\\posters.lst";
            strKillFile = DD.TopDir + "\\lists\\" + strName + "\\kill.lst";
            strDigestHeaderFile = DD.TopDir + "\\lists\\" + strName + "\\digest_header.txt";
            strDigestTrailerFile = DD.TopDir + "\\lists\\" + strName + "\\digest_trailer.txt";
            strDigestSeparatorFile = DD.TopDir + "\\lists\\" + strName + "\\digest_separator.txt";

            strKey=KeyStart+strHost+KeyEnd+"\\"+strName;

            strDirectory = DD.TopDir+"\\lists\\"+strName;
            // GetValue returns the given default only when the value is absent; an existing empty
            // value comes back as "", which is why Day, Hour, Minute, Month and Year are
            // length-checked and reset to their defaults afterwards.
            strAdmin=(string)Registry.GetValue(strKey,"Administrator","");
            strAMPM=(string)Registry.GetValue(strKey, "AMPM", "");
            // Day and Month fall back to "1" and Hour and Minute to "0", so the int properties
            // have a number to parse even when the registry holds nothing.
            strDay=(string)Registry.GetValue(strKey, "Day", "1");
            if (strDay.Length == 0)
                strDay="1";
            strDigestMailbox=(string)Registry.GetValue(strKey,"DigestMailbox","");
            strDigestSubject=(string)Registry.GetValue(strKey,"DigestSubject","");
            strHour=(string)Registry.GetValue(strKey,"Hour","0");
            if (strHour.Length == 0)
                strHour="0";
            strLastProcessingTime=(string)Registry.GetValue(strKey,"LastProcessingTime","");
            strMinute=(string)Registry.GetValue(strKey,"Minute","0");
            if (strMinute.Length == 0)
                strMinute="0";
            strMonth=(string)Registry.GetValue(strKey,"Month","1");
            if (strMonth.Length == 0)
                strMonth="1";
            strOtherPeriodicity=(string)Registry.GetValue(strKey,"OtherPeriodicity","");
            strPassword=(string)Registry.GetValue(strKey,"Password","");
            strPeriodicity=(string)Registry.GetValue(strKey,"Periodicity","");
            strYear=(string)Registry.GetValue(strKey,"Year","2006");
            if (strYear.Length == 0)
                strYear="2006";

            // These casts expect DWORD values, which GetValue returns as int, just like the boxed
            // default 0 used when a value is missing.
            nLimit=(int)Registry.GetValue(strKey, "Limit", 0);
            nRestricted=(int)Registry.GetValue(strKey, "Restricted", 0);
            nSplit=(int)Registry.GetValue(strKey, "Split", 0);
            bDisableListCommand=(int)Registry.GetValue(strKey, "DisableListCommand", 0) == 1;
            bEnableAuthPosters=(int)Registry.GetValue(strKey, "EnableAuthPosters", 0) == 1;
            bEnableDigest=(int)Registry.GetValue(strKey, "EnableDigest", 0) == 1;
            bEnableDigestHeader=(int)Registry.GetValue(strKey, "EnableDigestHeader", 0) == 1;
            bEnableDigestSeparator=(int)Registry.GetValue(strKey, "EnableDigestSeparator", 0) == 1;
            bEnableDigestTrailer=(int)Registry.GetValue(strKey, "EnableDigestTrailer", 0) == 1;
            bEnableHeader=(int)Registry.GetValue(strKey, "EnableHeader", 0) == 1;
            bEnableHeadersTrailersDigestPosting = (int)Registry.GetValue(strKey, "EnableHeadersTrailersForDigestPostings", 0) == 1;
            bEnableSubjectMods=(int)Registry.GetValue(strKey, "EnableSubjectMods", 0) == 1;
            bEnableSubjectUnsubs=(int)Registry.GetValue(strKey, "EnableSubjectUnsubscribes", 0) == 1;
            bEnableTrailer=(int)Registry.GetValue(strKey, "EnableTrailer", 0) == 1;
            bPrivateList=(int)Registry.GetValue(strKey, "PrivateList", 0) == 1;
            bReplyToList=(int)Registry.GetValue(strKey, "ReplyToList", 0) == 1;
            bStripNonTextAtt=(int)Registry.GetValue(strKey, "StripNonTextAtt", 0) == 1;
            bUsePassword=(int)Registry.GetValue(strKey,"UsePassword", 0) == 1;

            // A missing file clears the field instead of keeping an earlier value, which matters
            // when ReLoad runs after a file has been removed.
            if (File.Exists(strHeaderFile))
            {
                String strLine;

                StreamReader Input;
                // Each text file is read line by line, the lines joined by "\r\n". A file holding
                // "a" and "b" on two lines loads as "a\r\nb"; the final line break is dropped.
                Input = File.OpenText(strHeaderFile);
                StringBuilder SB = new StringBuilder();
                
                if (Input != null)
                {
                    while ((strLine=Input.ReadLine()) != null)
                    {
                        // The separator is added only once SB holds text, so leading blank lines
                        // vanish: lines "", "" and "x" load as "x", while a blank line in the
                        // middle is kept, so "a", "", "b" loads as "a\r\n\r\nb".
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strHeader=SB.ToString();
            }
            else
            {
                strHeader = "";
            }

            // trailer.txt goes through the same line joining as the header file.
            if (File.Exists(strTrailerFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strTrailerFile);
                StringBuilder SB = new StringBuilder();
                
                if (Input != null)
                {
                    while ((strLine=Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strTrailer=SB.ToString();
            }
            else
            {
                strTrailer = "";
            }

            // subject.txt is joined the same way, so a multi-line file becomes one string with
            // \r\n between lines.
            if (File.Exists(strSubjectFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strSubjectFile);
                StringBuilder SB = new StringBuilder();
                
                if (Input != null)
                {
                    while ((strLine=Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strSubject=SB.ToString();
            }
            else
            {
                strSubject = "";
            }

            if (File.Exists(strHelpFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strHelpFile);
				StringBuilder SB = new StringBuilder();

                if (Input != null)
                {
                    while ((strLine = Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strHelp=SB.ToString();
            }
            else
            {
                strHelp = "";
            }

            if (File.Exists(strSubscribeFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strSubscribeFile);
				StringBuilder SB = new StringBuilder();

                if (Input != null)
                {
                    while ((strLine = Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strSubscribeMsg=SB.ToString();
            }
            else
            {
                strSubscribeMsg = "";
            }

            // posters.lst and kill.lst are joined the same way, so their entries come out as one
            // multi-line string rather than a list, and Save writes that string back as a whole.
            if (File.Exists(strPostersFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strPostersFile);
				StringBuilder SB = new StringBuilder();

                if (Input != null)
                {
                    while ((strLine = Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strPosters=SB.ToString();
            }
            else
            {
                strPosters = "";
            }

            if (File.Exists(strKillFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strKillFile);
				StringBuilder SB = new StringBuilder();

                if (Input != null)
                {
                    while ((strLine = Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strKill=SB.ToString();
            }
            else
            {
                strKill = "";
            }

            // The three digest texts have their own files, digest_header.txt, digest_trailer.txt
            // and digest_separator.txt, in the same folder.
            if (File.Exists(strDigestHeaderFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strDigestHeaderFile);
				StringBuilder SB = new StringBuilder();

                if (Input != null)
                {
                    while ((strLine = Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strDigestHeader=SB.ToString();
            }
            else
            {
                strDigestHeader = "";
            }

            if (File.Exists(strDigestTrailerFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strDigestTrailerFile);
				StringBuilder SB = new StringBuilder();

                if (Input != null)
                {
                    while ((strLine = Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strDigestTrailer=SB.ToString();
            }
            else
            {
                strDigestTrailer = "";
            }

            if (File.Exists(strDigestSeparatorFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strDigestSeparatorFile);
				StringBuilder SB = new StringBuilder();

                if (Input != null)
                {
                    while ((strLine = Input.ReadLine()) != null)
                    {
                        SB.Append(SB.Length > 0 ? "\r\n" : "").Append(strLine);
                    }
                    Input.Close();
                }
                strDigestSeparator=SB.ToString();
            }
            else
            {
                strDigestSeparator = "";
            }

            // The title comes from the shared lists.txt that indexes all lists of the host, and it
            // stays empty when the file or a matching line is absent.
            string strListTXTFile;

            strListTXTFile=DD.TopDir+"\\lists\\lists.txt";

            strTitle="";
            
            if (File.Exists(strListTXTFile))
            {
                StreamReader Input;

                Input = File.OpenText(strListTXTFile);
                // bFound is tested only before the loop, so the loop reads to the end and a later
                // matching line replaces the title taken from an earlier one.
                bool bFound=false;
                
                if (Input != null && !bFound)
                {
                    String strLine;
                    int i;
                    
                    while ((strLine=Input.ReadLine()) != null)
                    {
                        // The first space splits a line into list name and title: "news  Weekly
                        // news" gives i=4, the name "news" and, after Trim, the title "Weekly
                        // news"; a line with no space or with a leading space (i <= 0) is skipped.
                        i=strLine.IndexOf(' ');
                        if (i > 0)
                        {
                            string strTemp = strLine.Substring(0, i);

                            // The ignoreCase argument is true, so NEWS in the file matches the
                            // list news.
                            if (String.Compare(strTemp, strName, true) == 0)
                            {
                                strTitle = strLine.Substring(i).Trim();
                                bFound=true;
                            }
                        }
                    }
                    Input.Close();
                }
            }
        }

        /// <summary>
        /// Writes everything Load reads, in this order: the registry key, the aliases, the registry
        /// values, the text files, the address files when loaded, then the lists.txt entry. Nothing
        /// is rolled back, so an exception part-way leaves the earlier steps on disk.
        /// </summary>
        public void Save()
        {
            if (strName == null || strHost == null)
                return;

            DomainData DD=new DomainData(strHost);

            string strKey;
            strKey=HiveStart+strHost+KeyEnd+"\\"+strName;

            RegistryKey HiveKey;
            // The key is opened writable and created when missing, so Save can make a new list; it
            // is closed again because the values go through Registry.SetValue with the full path.
            // A null from CreateSubKey stops Save before any alias or file is touched.
            HiveKey=Registry.LocalMachine.OpenSubKey(strKey, true);
            if (HiveKey==null)
            {
                HiveKey=Registry.LocalMachine.CreateSubKey(strKey);
                if (HiveKey==null)
                    return;
            }
            HiveKey.Close();

            // OwnerAlias is null when Load never got that far, as for a list built with the
            // default constructor and the setters; this branch then creates the aliases and fills
            // every file path, including the subject, help, subscribe, posters, kill and digest
            // paths that the setters leave unset.
            if (OwnerAlias == null)
            {
                OwnerAlias = new Alias(strName + "-owner", strHost);
            
                if (ProgramAlias == null)
                {
                    // The list's own alias is marked as a program alias whose command line ends
                    // with the host and list, for example "example.com news".
                    ProgramAlias = new Alias(strName, strHost);
				    ProgramAlias.Program=true;
                    ProgramAlias.CommandLine = "imailsrv " + strHost + " " + strName;
                }

                if (DD==null)
                    return;

                strAddressFile=DD.TopDir+"\\lists\\"+strName+"\\users.lst";
                strNamesFile=DD.TopDir+"\\lists\\"+strName+"\\users.txt";
                strDigestFile=DD.TopDir+"\\lists\\"+strName+"\\digest.lst";
                strHeaderFile=DD.TopDir+"\\lists\\"+strName+"\\header.txt";
                strTrailerFile=DD.TopDir+"\\lists\\"+strName+"\\trailer.txt";
                strSubjectFile=DD.TopDir+"\\lists\\"+strName+"\\subject.txt";
                strHelpFile=DD.TopDir+"\\lists\\"+strName+"\\help.txt";
                strSubscribeFile=DD.TopDir+"\\lists\\"+strName+"\\subscrib.txt";
                strPostersFile = DD.TopDir + "\\lists\\" + strName + "\\posters.lst";
                strKillFile = DD.TopDir + "\\lists\\" + strName + "\\kill.lst";
                strDirectory = DD.TopDir + "\\lists\\" + strName;

                strDigestHeaderFile = DD.TopDir + "\\lists\\" + strName + "\\digest_header.txt";
                strDigestTrailerFile = DD.TopDir + "\\lists\\" + strName + "\\digest_trailer.txt";
                strDigestSeparatorFile = DD.TopDir + "\\lists\\" + strName + "\\digest_separator.txt";
            }

            // The owner text is pushed into the owner alias before both are saved, so a changed
            // Owner property takes effect here.
            OwnerAlias.FromString(strOwner);
            OwnerAlias.Save();
            ProgramAlias.Save();
            
            strKey=KeyStart+strHost+KeyEnd+"\\"+strName;

            // The plain string fields are written as registry strings, the form Load casts back
            // with (string).
            Registry.SetValue(strKey, "Administrator", strAdmin);
            Registry.SetValue(strKey, "AMPM", strAMPM);
            Registry.SetValue(strKey, "Day", strDay);
            Registry.SetValue(strKey, "DigestMailbox", strDigestMailbox);
            Registry.SetValue(strKey, "DigestSubject", strDigestSubject);
            Registry.SetValue(strKey, "Hour", strHour);
            Registry.SetValue(strKey, "LastProcessingTime", strLastProcessingTime);
            Registry.SetValue(strKey, "Minute", strMinute);
            Registry.SetValue(strKey, "Month", strMonth);
            Registry.SetValue(strKey, "OtherPeriodicity", strOtherPeriodicity);
            Registry.SetValue(strKey, "Password", strPassword);
            Registry.SetValue(strKey, "Periodicity", strPeriodicity);
            Registry.SetValue(strKey, "Year", strYear);

            // DWord kind turns each int into a DWORD and each bool into 1 or 0, the encoding that
            // Load compares against.
            Registry.SetValue(strKey, "Limit", nLimit, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "Restricted", nRestricted, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "DisableListCommand", bDisableListCommand, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableAuthPosters", bEnableAuthPosters, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableDigest", bEnableDigest, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableDigestHeader", bEnableDigestHeader, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableDigestSeparator", bEnableDigestSeparator, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableDigestTrailer", bEnableDigestTrailer, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableHeader", bEnableHeader, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableHeadersTrailersForDigestPostings", bEnableHeadersTrailersDigestPosting, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableSubjectMods", bEnableSubjectMods, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableSubjectUnsubscribes", bEnableSubjectUnsubs, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "EnableTrailer", bEnableTrailer, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "PrivateList", bPrivateList, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "ReplyToList", bReplyToList, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "Split", nSplit, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "StripNonTextAtt", bStripNonTextAtt, RegistryValueKind.DWord);
            Registry.SetValue(strKey, "UsePassword", bUsePassword, RegistryValueKind.DWord);
          
            // The folder has to exist before any File.CreateText below, which would otherwise fail
            // for a new list.
            if (!Directory.Exists(strDirectory))
            {
                Directory.CreateDirectory(strDirectory);
            }

            // Text that is empty or only whitespace deletes its file instead, so "  " reloads as
            // "". WriteLine adds a final line break that Load drops, so "a\r\nb" survives a save
            // and a reload unchanged.
            if (strHeader.Trim().Length > 0)
            {
                StreamWriter Output;
                // CreateText replaces any existing header.txt completely.
                Output = File.CreateText(strHeaderFile);

                if (Output != null)
                {
                    Output.WriteLine(strHeader);
                    Output.Close();
                }
            }
            else if (File.Exists(strHeaderFile))
            {
                File.Delete(strHeaderFile);
            }
            
            if (strTrailer.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strTrailerFile);

                if (Output != null)
                {
                    Output.WriteLine(strTrailer);
                    Output.Close();
                }
            }
            else if (File.Exists(strTrailerFile))
            {
                File.Delete(strTrailerFile);
            }

            if (strSubject.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strSubjectFile);

                if (Output != null)
                {
                    Output.WriteLine(strSubject);
                    Output.Close();
                }
            }
            else if (File.Exists(strSubjectFile))
            {
                File.Delete(strSubjectFile);
            }

            // The kill, digest, posters, subscribe and help texts below follow the same
            // write-or-delete rule as the header.
            if (strKill.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strKillFile);

                if (Output != null)
                {
                    Output.WriteLine(strKill);
                    Output.Close();
                }
            }
            else if (File.Exists(strKillFile))
            {
                File.Delete(strKillFile);
            }

            if (strDigestHeader.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strDigestHeaderFile);

                if (Output != null)
                {
                    Output.WriteLine(strDigestHeader);
                    Output.Close();
                }
            }
            else if (File.Exists(strDigestHeaderFile))
            {
                File.Delete(strDigestHeaderFile);
            }
            
            if (strDigestTrailer.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strDigestTrailerFile);

                if (Output != null)
                {
                    Output.WriteLine(strDigestTrailer);
                    Output.Close();
                }
            }
            else if (File.Exists(strDigestTrailerFile))
            {
                File.Delete(strDigestTrailerFile);
            }

            if (strDigestSeparator.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strDigestSeparatorFile);

                if (Output != null)
                {
                    Output.WriteLine(strDigestSeparator);
                    Output.Close();
                }
            }
            else if (File.Exists(strDigestSeparatorFile))
            {
                File.Delete(strDigestSeparatorFile);
            }

            if (strPosters.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strPostersFile);

                if (Output != null)
                {
                    Output.WriteLine(strPosters);
                    Output.Close();
                }
            }
            else if (File.Exists(strPostersFile))
            {
                File.Delete(strPostersFile);
            }

            if (strSubscribeMsg.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strSubscribeFile);

                if (Output != null)
                {
                    Output.WriteLine(strSubscribeMsg);
                    Output.Close();
                }
            }
            else if (File.Exists(strSubscribeFile))
            {
                File.Delete(strSubscribeFile);
            }

            if (strHelp.Trim().Length > 0)
            {
                StreamWriter Output;
                Output = File.CreateText(strHelpFile);

                if (Output != null)
                {
                    Output.WriteLine(strHelp);
                    Output.Close();
                }
            }
            else if (File.Exists(strHelpFile))
            {
                File.Delete(strHelpFile);
            }

            // The address files are rebuilt from the arrays only when members were loaded in this
            // object, and CreateText replaces each file in full.
            if(bUsersLoaded)
            {
                StreamWriter Output;
                string strWrite;

                Output = File.CreateText(strAddressFile);

                if (Output != null)
                {
                    foreach (UserInfo UT in UserArray)
                    {
                        strWrite = "<" + UT.strAddress + ">";
                        Output.WriteLine(strWrite);
                    }

                    Output.Close();
                }

                Output = File.CreateText(strNamesFile);

                if (Output != null)
                {
                    foreach (UserInfo UT in UserArray)
                    {
                        strWrite = "<" + UT.strAddress + "> \"" + UT.strName + "\"";
                        Output.WriteLine(strWrite);
                    }

                    Output.Close();
                }

                // digest.lst holds addresses only, so names of digest members are not stored.
                Output = File.CreateText(strDigestFile);

                if (Output != null)
                {
                    foreach (UserInfo UT in DigestArray)
                    {
                        strWrite = "<" + UT.strAddress + ">";
                        Output.WriteLine(strWrite);
                    }
                    Output.Close();
                }
            }
            
            
            if (DD != null)
            {
                string strListTXTFile;
                string strListBAKFile;

                strListTXTFile=DD.TopDir+"\\lists\\lists.txt";
                strListBAKFile=DD.TopDir+"\\lists\\lists.bak";
                
                bool bFound;
                bFound=false;
                
                // An old lists.bak is removed first because File.Move fails when its destination
                // exists; the current index then becomes lists.bak and is copied line by line into
                // a new lists.txt.
                if (File.Exists(strListBAKFile))
                {
                    File.Delete(strListBAKFile);
                }
 
                if (File.Exists(strListTXTFile))
                {
                    File.Move(strListTXTFile, strListBAKFile);
                }

                StreamWriter Output;
                
                Output = File.CreateText(strListTXTFile);
                if (File.Exists(strListBAKFile))
                {
                    StreamReader Input;
                    Input = File.OpenText(strListBAKFile);
                 
                    if (Input != null)
                    {
                        string strLine;
                        int i;
                        
                        while ((strLine=Input.ReadLine()) != null)
                        {
                            // Lines are matched on the name before the first space, as in Load;
                            // each matching line is replaced by the name and current title, and
                            // every other line, including those with no space or a leading space,
                            // is copied unchanged.
                            i=strLine.IndexOf(' ');
                            if (i > 0)
                            {
                                string strTemp = strLine.Substring(0, i);

                                if (String.Compare(strTemp, strName, true) == 0)
                                {
                                    bFound = true;
                                    if (Output != null)
                                    {
                                        // The name is written as strName holds it, so the index
                                        // takes this object's casing, and an empty title gives
                                        // "news " with a trailing space.
                                        Output.WriteLine(strName + " " + strTitle);
                                    }
                                }
                                else
                                {
                                    Output.WriteLine(strLine);
                                }
                            }
                            else
                            {
                                Output.WriteLine(strLine);
                            }
                        }
                        Input.Close();
                    }
               }

               // A list not yet in the index is appended at the end.
               if (!bFound && Output != null)
               {
                   Output.WriteLine(strName + " " + strTitle);
               }

               if (Output != null)
               {
                   Output.Close();
               }
           }
        }

        /// <summary>
        /// Reads users.lst and digest.lst into fresh arrays, sorts both, then attaches names from
        /// users.txt to matching entries of the user array. bUsersLoaded is set before any file is
        /// read.
        /// </summary>
        private void LoadUsers()
        {
            UserArray = new ArrayList();

            bUsersLoaded=true;
            UserInfo U;
            
            if (File.Exists(strAddressFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strAddressFile);
                
                if (Input != null)
                {
                    while ((strLine=Input.ReadLine()) != null)
                    {
                        U = new UserInfo();

                        strLine = strLine.Replace("<", "");
                        U.strAddress = strLine.Replace(">", "");
                        UserArray.Add(U);
                    }
                    Input.Close();
                }
            }

            DigestArray = new ArrayList();
            
            if (File.Exists(strDigestFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strDigestFile);
                
                if (Input != null)
                {
                    while ((strLine=Input.ReadLine()) != null)
                    {
                        U = new UserInfo();

                        strLine = strLine.Replace("<", "");
                        U.strAddress = strLine.Replace(">", "");
                        DigestArray.Add(U);
                    }
                    Input.Close();
                }
            }

            // Sorting uses UserInfo.CompareTo, a case-insensitive comparison of addresses; the
            // name lookup below and every later BinarySearch rely on this order.
            UserArray.Sort();
            DigestArray.Sort();
            
            UserInfo SearchName=new UserInfo();

            if (File.Exists(strNamesFile))
            {
                String strLine;

                StreamReader Input;
                Input = File.OpenText(strNamesFile);
                
                if (Input != null)
                {
                    while ((strLine=Input.ReadLine()) != null)
                    {
                        int iEnd;
                        int iStart;

                        iStart=strLine.IndexOf('\"');
                        iEnd=strLine.LastIndexOf('\"');
                        // A line with a single quote gives iStart equal to iEnd and is skipped.
                        if (iStart >= 0 && iEnd > iStart)
                        {
                            string strAddress = strLine.Substring(0, iStart);
                            string strName = strLine.Substring(iStart+1, iEnd - iStart - 1);
                            if (strName.Length > 0)
                            {
                                strAddress = strAddress.Replace("<", "");
                                strAddress = strAddress.Replace(">", "");

                                SearchName.strAddress=strAddress.Trim();
                                int iIndex=UserArray.BinarySearch(SearchName);

                                if (iIndex >= 0)
								{
								    // UserInfo is a class, so setting strName changes the object
								    // already held in the array.
								    UserInfo UIT=(UserInfo)UserArray[iIndex];
									UIT.strName=strName;
									UserArray[iIndex]=UIT;
								}
                            }
                        }
                    }
                    Input.Close();
                }
            }
        }
                    
        /// <summary>
        /// Removes the list's registry key and its directory. An error from either is thrown to
        /// the caller; a directory that is already gone is not an error.
        /// </summary>
        public void Delete()
        {
            // Only the name is checked; with a null host the concatenation opens the _lists key
            // directly under domains.
            if (strName == null)
                return;

            string strHive="software\\priveren\\imail\\domains\\";
            string strKeyEnd="\\_lists";

            RegistryKey HKLM;
            HKLM=Registry.LocalMachine;

            RegistryKey Hive;
            // Opened writable because DeleteSubKeyTree needs write access; when the _lists key is
            // missing, Hive is null and only the folder is removed.
            Hive=HKLM.OpenSubKey(strHive+strHost+strKeyEnd, true);

            try
            {
                if (Hive != null)
                {
                    // Removes the list's key together with all of its subkeys.
                    Hive.DeleteSubKeyTree(strName);
                }

                // strDirectory is set only by Load, Save or the Name and HostName setters. If none
                // of them ran, this call throws.
                Directory.Delete(strDirectory, true);
            }
            catch (DirectoryNotFoundException)
            {
                // A list whose folder is already gone has nothing more to delete.
            }
            catch
            {
                throw;
            }
            finally
            {
                // Hive is closed on every path, including when an error is rethrown.
                if (Hive != null)
                    Hive.Close();
            }
        }

        /// <summary>
        /// Loads the members first if needed; the match ignores case, and when an address appears
        /// twice only the entry BinarySearch lands on is removed. An absent address leaves the
        /// array unchanged, and the change reaches users.lst and users.txt only on Save.
        /// </summary>
        public void RemoveAddress(string strAddress)
        {
            if (!bUsersLoaded)
            {
                LoadUsers();
            }
            
            UserInfo SearchName=new UserInfo();
            SearchName.strAddress=strAddress;
            int iIndex=UserArray.BinarySearch(SearchName);
            
            if (iIndex >= 0)
            {
                UserArray.RemoveAt(iIndex); 
            }
        }

        /// <summary>
        /// Works like RemoveAddress but on the digest array only, so a member listed in both keeps
        /// its user entry.
        /// </summary>
        public void RemoveDigestAddress(string strAddress)
        {
            if (!bUsersLoaded)
            {
                LoadUsers();
            }
            
            UserInfo SearchName=new UserInfo();
            SearchName.strAddress=strAddress;
            int iIndex=DigestArray.BinarySearch(SearchName);
            
            if (iIndex >= 0)
            {
                DigestArray.RemoveAt(iIndex); 
            }
        }

        /// <summary>
        /// Adds without checking for an existing entry, so the same address can appear twice;
        /// sorting after each add keeps BinarySearch valid, and the new entry has no name.
        /// </summary>
        public void DigestAddAddress(string strAddress)
        {
            if (!bUsersLoaded)
            {
                LoadUsers();
            }

            UserInfo U;

            U=new UserInfo();
            U.strAddress=strAddress;

            DigestArray.Add(U);

            DigestArray.Sort();
        }

        /// <summary>
        /// Same as DigestAddAddress for the user array, with a name that Save writes to users.txt.
        /// </summary>
        public void AddAddress(string strAddress, string strName)
        {
            if (!bUsersLoaded)
            {
                LoadUsers();
            }

            UserInfo U;

            U=new UserInfo();
            U.strAddress=strAddress;
            U.strName=strName;
            UserArray.Add(U);

            UserArray.Sort();
        }

        public bool AddressExists(string strAddress)
        {
            bool bExists=false;

            if (!bUsersLoaded)
            {
                LoadUsers();
            }

            UserInfo SearchName=new UserInfo();
            SearchName.strAddress=strAddress;

            int iIndex=UserArray.BinarySearch(SearchName);

            if (iIndex >= 0)
            {
                return(true);
            }
            
            iIndex=DigestArray.BinarySearch(SearchName);

            if (iIndex >= 0)
            {
                return(true);
            }
            
            return(bExists);
        }

        /// <summary>
        /// Static, so it needs no instance; it asks the native library instead of reading the
        /// registry key that Load tests.
        /// </summary>
        public static bool ListExists(string Host, string List)
        {
            return(IMailListExists(Host, List));
        }


        /// <summary>
        /// Changes stay in memory until Save, and whitespace-only text makes Save delete
        /// header.txt.
        /// </summary>
        public string Header
        {
            get
            {
                return(strHeader);
            }
            set
            {
                strHeader=value;
            }
        }

        public string Trailer
        {
            get
            {
                return(strTrailer);
            }
            set
            {
                strTrailer=value;
            }
        }

        public string Admin
        {
            get
            {
                return(strAdmin);
            }
            set
            {
                strAdmin = value;
            }
        }

        public string AMPM
        {
            get
            {
                return (strAMPM);
            }
            set
            {
                strAMPM = value;
            }
        }

        /// <summary>
        /// The getter parses the stored string and yields 0 when it is not a number, so "x" gives
        /// 0; the setter stores the decimal text, so Day = 5 saves the string "5".
        /// </summary>
        public int Day
        {
            get
            {
                int i;

                int.TryParse(strDay, out i);

                return (i);
            }

            set
            {
                strDay = value.ToString();
            }
        }

        public string DigestMailbox
        {
            get
            {
                return (strDigestMailbox);
            }
            set
            {
                strDigestMailbox = value;
            }
        }

        public string DigestSubject
        {
            get
            {
                return (strDigestSubject);
            }
            set
            {
                strDigestSubject = value;
            }
        }

        /// <summary>
        /// Same parse rule as Day; with Load's fallback "0", a missing value reads as 0.
        /// </summary>
        public int Hour
        {
            get
            {
                int i;

                int.TryParse(strHour, out i);

                return (i);
            }
            set
            {
                strHour = value.ToString();
            }
        }

        /// <summary>
        /// Kept as a raw string that this class never parses or updates; Save writes back whatever
        /// was read or set.
        /// </summary>
        public string LastProcessingTime
        {
            get
            {
                return (strLastProcessingTime);
            }
            set
            {
                strLastProcessingTime = value;
            }
        }

        public int Minute
        {
            get
            {
                int i;

                int.TryParse(strMinute, out i);

                return (i);
            }
            set
            {
                strMinute = value.ToString();
            }
        }

        public int Month
        {
            get
            {
                int i;

                int.TryParse(strMonth, out i);

                return (i);
            }
            set
            {
                strMonth = value.ToString();
            }
        }

        public string OtherPeriodicity
        {
            get
            {
                return (strOtherPeriodicity);
            }
            set
            {
                strOtherPeriodicity = value;
            }
        }

        public string Password
        {
            get
            {
                return (strPassword);
            }
            set
            {
                strPassword = value;
            }
        }

        public string Periodicity
        {
            get
            {
                return (strPeriodicity);
            }
            set
            {
                strPeriodicity = value;
            }
        }

        /// <summary>
        /// Same parse rule as Day, so an unparsable year reads as 0 rather than as Load's fallback.
        /// </summary>
        public int Year
        {
            get
            {
                int i;

                int.TryParse(strYear, out i);

                return (i);
            }
            set
            {
                strYear = value.ToString();
            }
        }



        public bool DisableListCommand
        {
            get
            {
                return(bDisableListCommand);
            }

            set
            {
                bDisableListCommand=value;
            }
        }

        public bool EnableAuthPosters
        {
            get
            {
                return(bEnableAuthPosters);
            }

            set
            {
                bEnableAuthPosters=value;
            }
        }


        public bool EnableDigest
        {
            get
            {
                return(bEnableDigest);
            }

            set
            {
                bEnableDigest=value;
            }
        }

        public bool EnableDigestHeader
        {
            get
            {
                return(bEnableDigestHeader);
            }

            set
            {
                bEnableDigestHeader=value;
            }
        }

        public bool EnableDigestSeparator
        {
            get
            {
                return(bEnableDigestSeparator);
            }

            set
            {
                bEnableDigestSeparator=value;
            }
        }

        public bool EnableDigestTrailer
        {
            get
            {
                return(bEnableDigestTrailer);
            }

            set
            {
                bEnableDigestTrailer=value;
            }
        }

        public bool EnableHeader
        {
            get
            {
                return(bEnableHeader);
            }

            set
            {
                bEnableHeader=value;
            }
        }

        /// <summary>
        /// Backs the registry value EnableHeadersTrailersForDigestPostings.
        /// </summary>
        public bool EnabeHeadersTrailersDigestPosting
        {
            get
            {
                return (bEnableHeadersTrailersDigestPosting);
            }
            set
            {
                bEnableHeadersTrailersDigestPosting = value;
            }
        }

        public bool EnableSubjectMods
        {
            get
            {
                return(bEnableSubjectMods);
            }

            set
            {
                bEnableSubjectMods=value;
            }
        }

        public bool EnableSubjectUnsubs
        {
            get
            {
                return(bEnableSubjectUnsubs);
            }

            set
            {
                bEnableSubjectUnsubs=value;
            }
        }

        public bool EnableTrailer
        {
            get
            {
                return(bEnableTrailer);
            }

            set
            {
                bEnableTrailer=value;
            }
        }

        public bool PrivateList
        {
            get
            {
                return(bPrivateList);
            }

            set
            {
                bPrivateList=value;
            }
        }

        public bool ReplyToList
        {
            get
            {
                return(bReplyToList);
            }

            set
            {
                bReplyToList=value;
            }
        }

        /// <summary>
        /// Any int is accepted and saved, but the three PostBy properties recognise only 0, 1 and
        /// 2, so any other value makes all three read false.
        /// </summary>
        public int Restricted
        {
            get
            {
                return(nRestricted);
            }

            set
            {
                nRestricted=value;
            }
        }

        /// <summary>
        /// The setter ignores the assigned value: PostByAnyone = false still sets nRestricted to 0,
        /// so a mode is chosen by assigning to one of the three PostBy properties.
        /// </summary>
        public bool PostByAnyone
        {
            get
            {
                return (nRestricted == 0);
            }
            set
            {
                nRestricted=0;
            }
        }

        public bool PostBySubscribers
        {
            get
            {
                return (nRestricted == 1);
            }
            set
            {
                nRestricted = 1;
            }
        }

        public bool PostByModerator
        {
            get
            {
                return (nRestricted == 2);
            }
            set
            {
                nRestricted = 2;
            }
        }

        public int Split
        {
            get
            {
                return(nSplit);
            }

            set
            {
                nSplit=value;
            }
        }

        public bool StripNonTextAtt
        {
            get
            {
                return(bStripNonTextAtt);
            }

            set
            {
                bStripNonTextAtt=value;
            }
        }

        public bool UsePassword
        {
            get
            {
                return(bUsePassword);
            }
            set
            {
                bUsePassword=value;
            }
        }

        /// <summary>
        /// Maps to the registry value Limit.
        /// </summary>
        public int MaxSize
        {
            get
            {
                return(nLimit);
            }
            set
            {
                nLimit=value;
            }
        }

        /// <summary>
        /// Read-only; null until Load, Save or a Name or HostName setter has built it.
        /// </summary>
        public string ListDirectory
        {
            get
            {
                return(strDirectory);
            }
        }

        /// <summary>
        /// Stored only in lists.txt, not in the registry; Save rewrites the matching index line
        /// with it.
        /// </summary>
        public string Title
        {
            get
            {
                return(strTitle);
            }
            set
            {
                strTitle=value;
            }
        }

        /// <summary>
        /// Renaming only redirects paths: the setter rebuilds the users, names, digest, header and
        /// trailer paths and the folder from the host's TopDir, while the other file paths keep
        /// their old values. Nothing on disk moves, and the rebuild is skipped while the host is
        /// null.
        /// </summary>
        public string Name
        {
            get
            {
                return(strName);
            }
            set
            {
                strName=value;

                if (strHost != null)
                {
                    DomainData DD=new DomainData(strHost);

                    if (DD==null)
                        return;

                    strAddressFile=DD.TopDir+"\\lists\\"+strName+"\\users.lst";
                    strNamesFile=DD.TopDir+"\\lists\\"+strName+"\\users.txt";
                    strDigestFile=DD.TopDir+"\\lists\\"+strName+"\\digest.lst";
                    strHeaderFile=DD.TopDir+"\\lists\\"+strName+"\\header.txt";
                    strTrailerFile=DD.TopDir+"\\lists\\"+strName+"\\trailer.txt";
                    strDirectory=DD.TopDir+"\\lists\\"+strName;
                }//end if
            }//end set
        }//end Name

        /// <summary>
        /// Held as text until Save passes it to OwnerAlias.FromString.
        /// </summary>
        public string Owner
        {
            get
            {
                return(strOwner);
            }
            set
            {
                strOwner=value;
            }
        }

        /// <summary>
        /// Backed by subject.txt; a multi-line file loads with \r\n between lines.
        /// </summary>
        public string Subject
        {
            get
            {
                return(strSubject);
            }
            set
            {
                strSubject=value;
            }
        }

        /// <summary>
        /// Backed by kill.lst and exposed as one multi-line string.
        /// </summary>
        public string KillList
        {
            get
            {
                return(strKill);
            }
            set
            {
                strKill=value;
            }
        }

        public string DigestHeader
        {
            get
            {
                return(strDigestHeader);
            }
            set
            {
                strDigestHeader=value;
            }
        }

        public string DigestTrailer
        {
            get
            {
                return(strDigestTrailer);
            }
            set
            {
                strDigestTrailer=value;
            }
        }
        
        public string DigestSeparator
        {
            get
            {
                return(strDigestSeparator);
            }
            set
            {
                strDigestSeparator=value;
            }
        }

        public string Posters
        {
            get
            {
                return(strPosters);
            }
            set
            {
                strPosters=value;
            }
        }

        public string SubscribeMsg
        {
            get
            {
                return(strSubscribeMsg);
            }
            set
            {
                strSubscribeMsg=value;
            }
        }

        public string Help
        {
            get
            {
                return(strHelp);
            }
            set
            {
                strHelp=value;
            }
        }
        
        /// <summary>
        /// Mirror of the Name setter: it rebuilds the same subset of paths once a name is set, so a
        /// new list can receive the two setters in either order.
        /// </summary>
        public string HostName
        {
            get
            {
                return(strHost);
            }

            set
            {
                strHost=value;

                if (strName != null)
                {
                    DomainData DD=new DomainData(strHost);

                    if (DD==null)
                        return;

                    strAddressFile=DD.TopDir+"\\lists\\"+strName+"\\users.lst";
                    strNamesFile=DD.TopDir+"\\lists\\"+strName+"\\users.txt";
                    strDigestFile=DD.TopDir+"\\lists\\"+strName+"\\digest.lst";
                    strHeaderFile=DD.TopDir+"\\lists\\"+strName+"\\header.txt";
                    strTrailerFile=DD.TopDir+"\\lists\\"+strName+"\\trailer.txt";
                    strDirectory=DD.TopDir+"\\lists\\"+strName;
                }
            }
        }

        /// <summary>
        /// Triggers LoadUsers on first access, and after ReLoad the next access reads the files
        /// again.
        /// </summary>
        public ArrayList Users
        {
            get
            {
                if (!bUsersLoaded)
                {
                    LoadUsers();
                }
                
                return(UserArray);
            }
        }

        /// <summary>
        /// Shares the load with Users, so either property loads both arrays at once.
        /// </summary>
        public ArrayList DigestUsers
        {
            get
            {
                if (!bUsersLoaded)
                {
                    LoadUsers();
                }
                
                return(DigestArray);
            }
        }
        
        /// <summary>
        /// One member: an address plus an optional name, which is null for digest entries; ordering
        /// in the sorted arrays depends on the address alone.
        /// </summary>
        public class UserInfo : MarshalByRefObject, IComparable
        {

            public string strName;
            public string strAddress;

            public int CompareTo(object obj)
            {

                UserInfo Right=(UserInfo)obj;

                return String.Compare(strAddress, Right.strAddress, true);
            }
        }
    }
}
