/*
 * Holds a domain's default mailing-list settings. The administrator, owner, split count and size
 * limit are values in the domain's _lists registry key. Two message texts are files in the lists
 * folder under the domain's TopDir. The constructor reads all of these and swallows any exception,
 * so anything not yet read keeps its initial value: empty messages, null or empty names and zero
 * counts. Save writes the registry values back, then writes or deletes each message file depending
 * on whether its trimmed text is empty.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Remoting;
using Microsoft.Win32;
// ListSettings
namespace IMailAPI_NET
{
    public class ListSettings : System.MarshalByRefObject
    {
        /// <summary>
        /// Registry.GetValue and SetValue take a full path that starts with the root name, so
        /// KeyStart + domain + KeyEnd names the key directly.
        /// </summary>
        private string KeyStart = "HKEY_LOCAL_MACHINE\\software\\priveren\\imail\\domains\\";
        private string KeyEnd = "\\_lists";
        private string strDomain;
        private string DefListOwner;
        private string DefAdminID;
        private string SyntaxMsg = "";
        private string NoListMsg = "";
        /// <summary>
        /// nDefMaxSize is stored as DefLimit and nRecipients as DefSplit.
        /// </summary>
        private UInt32 nDefMaxSize;
        private UInt32 nRecipients;

        public ListSettings(string strDomain)
        {
            String strSyntaxName;
            String strNoListName;
            String strKeyLoc;
            DomainData dd;
            StringBuilder strb;

            try
            {
             dd = new DomainData(strDomain);

             this.strDomain = strDomain;
                strKeyLoc = KeyStart + strDomain + KeyEnd;
                // A missing key (null) reads as the defaults.
             DefAdminID = (String)Registry.GetValue(strKeyLoc, "DefAdministrator", "") ?? "";
                DefListOwner = (String)Registry.GetValue(strKeyLoc, "DefOwner", "") ?? "";
                Int32 n;
                // The DWORD comes back as an Int32 and is reinterpreted as UInt32 in the default
                // unchecked context. For example, a stored 0xFFFFFFFF reads as -1 and becomes
                // 4294967295.
                n = (Int32)(Registry.GetValue(strKeyLoc, "DefSplit", 0) ?? 0);
                nRecipients = (UInt32)n;
                n = (Int32)(Registry.GetValue(strKeyLoc, "DefLimit", 0) ?? 0);
                nDefMaxSize = (UInt32)n;

             if ( dd != null )
             {
                 strNoListName = dd.TopDir + "\\lists\\Nolist.txt";
                 strSyntaxName = dd.TopDir + "\\lists\\syntax.txt";
                 strb = new StringBuilder();
                 string strLine;
                 // A missing file leaves the message empty.
                 if ( File.Exists( strNoListName ) )
                 {
                  StreamReader sr = File.OpenText(strNoListName);
                    // Each line, the last one included, gets a CRLF appended, so a file with lines
                    // a and b loads as a, CRLF, b, CRLF.
                    while ((strLine=sr.ReadLine())!=null) 
                    {
                        strb.Append(strLine);
                        strb.Append("\r\n");
                    }
                  NoListMsg = strb.ToString();
                  sr.Close();
                 }

                 // Now for the syntax message
                 strb = new StringBuilder();
                 if ( File.Exists( strSyntaxName ) )
                 {
                  StreamReader sr = File.OpenText(strSyntaxName);
                    while ((strLine=sr.ReadLine())!=null) 
                    {
                        strb.Append(strLine);
                        strb.Append("\r\n");
                    }
                  // Assigning through the property stores the same field that NoListMsg is
                  // assigned to directly above.
                  SyntaxMessage = strb.ToString();
                  sr.Close();
                 }

              }

            }
            catch
            {
            }  
        }

        public void Save()
        {
            DomainData dd = new DomainData( strDomain );
            String      strKeyLoc = KeyStart + strDomain + KeyEnd;

            // Registry.SetValue creates the _lists key when it does not exist.
            Registry.SetValue(strKeyLoc, "DefAdministrator", DefAdminID);
            Registry.SetValue(strKeyLoc, "DefOwner", DefListOwner);
            // Written back as the same bit pattern in a signed DWORD.
            Registry.SetValue(strKeyLoc, "DefSplit", unchecked((Int32)nRecipients), RegistryValueKind.DWord);
            Registry.SetValue(strKeyLoc, "DefLimit", unchecked((Int32)nDefMaxSize), RegistryValueKind.DWord);

            if ( dd != null )
            {
                String strNoListName;
                String strSyntaxName;

                strNoListName = dd.TopDir + "\\lists\\Nolist.txt";
                strSyntaxName = dd.TopDir + "\\lists\\syntax.txt";
                // The lists folder may not exist yet when the domain has no list.
                Directory.CreateDirectory( dd.TopDir + "\\lists" );

                // Trimming removes the CRLF that loading appends after the last line, so a load
                // followed by a save does not make the text grow.
                NoListMsg = NoListMessage.Trim();
                SyntaxMsg = SyntaxMessage.Trim();   // clean up the memory a bit

                // Text that is empty after trimming removes the file instead of writing a blank
                // one.
                if ( NoListMsg.Length > 0 )
                {
                    // save the message
                 StreamWriter sw = File.CreateText( strNoListName );
                 if ( sw != null )
                 {
                        // WriteLine adds one line ending, and CreateText replaces any earlier
                        // contents.
                        sw.WriteLine( NoListMsg );
                     sw.Close();
                 }
                }
                else
                {
                    // delete the file
                    if ( File.Exists( strNoListName ) )
                        File.Delete( strNoListName );
                }


                // SyntaxMessage returns the just-trimmed SyntaxMsg, so this check matches the one
                // above.
                if ( SyntaxMessage.Length > 0 )
                {
                    // save the message
                 StreamWriter sw = File.CreateText( strSyntaxName );
                 if ( sw != null )
                 {
                        sw.WriteLine( SyntaxMessage );
                     sw.Close();
                 }
                }
                else
                {
                    // delete the file
                    if ( File.Exists( strSyntaxName ) )
                        File.Delete( strSyntaxName );
                } 

            }
        }

        public String DefaultListOwner
        {
            get
            {
                return (DefListOwner);
            }
            set
            {
                DefListOwner = value;
            }
        }

        public String DefaultListAdmin
        {
            get
            {
                return (DefAdminID);
            }
            set
            {
                DefAdminID = value;
            }
        }

        public String SyntaxMessage
        {
            get
            {
                return (SyntaxMsg);
            }
            set
            {
                SyntaxMsg = value;
            }
        }

        public String NoListMessage
        {
            get
            {
                return (NoListMsg);
            }
            set
            {
                NoListMsg = value;
            }
        }

        public UInt32 DefaultMaxMsgSize
        {
            get
            {
                return (nDefMaxSize);
            }
            set
            {
                nDefMaxSize = value;
            }
        }

        public UInt32 DefaultRecipients
        {
            get
            {
                return (nRecipients);
            }
            set
            {
                nRecipients = value;
            }
        }
    }
}
