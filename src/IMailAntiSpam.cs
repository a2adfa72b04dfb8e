/*
 * Reads and writes anti-spam settings in the registry under HKEY_LOCAL_MACHINE.
 * IMailServerAntiSpam holds two server-wide logging values from the global key; it loads them in
 * its constructor and writes them back in Save. IMailAntiSpamFilterBase is a template for one
 * filter of one domain. Its Load and Save open the domain's key and let the subclass read or write
 * its own values first through the abstract overload. They then handle four shared values whose
 * names begin with the filter's prefix. Save finishes by returning the subclass's OnSuccessfulSave
 * result, which it reaches only after every write succeeded.
 */
using System;
using System.Runtime.Remoting;
using Microsoft.Win32;
using System.Security.AccessControl;

// IMailServerAntiSpam
namespace IMailAPI_NET
{
    public class IMailServerAntiSpam : System.MarshalByRefObject
    {
        protected int      m_lLogType;
        protected bool     m_bVerboseLogging;

        public IMailServerAntiSpam()
        {
            Load();
        }

        public int LogType
        {
            get
            {
                return (m_lLogType);
            }

            set
            {
                m_lLogType = value;
            }
        }

        public bool VerboseLogging
        {
            get
            {
                return (m_bVerboseLogging);
            }

            set
            {
                m_bVerboseLogging = value;
            }
        }

        public IMailDNSBlackListCollection DNSBlackLists
        {
            get
            {
                // Each get builds a new collection, so two reads give two separate objects.
                return (new IMailDNSBlackListCollection());
            }
        }

        public bool Load()
        {
            RegistryKey rk = null;

            try
            {
                String      strRegGlobalKey = "Software\\Priveren\\IMail\\Global";

                // OpenSubKey returns null rather than throwing when the key is missing, and the
                // null check below turns that into OpenGlobalRegKeyErr.
                rk = Registry.LocalMachine.OpenSubKey(strRegGlobalKey);
            }
            catch( Exception ex )
            {
                if( rk != null )
                {
                    rk.Close();
                }
                throw( ex );
            }

            if (rk == null)
            {
                throw new IMailAppException(ErrorCode.OpenGlobalRegKeyErr);
            }

            try
            {
                // A value stored as anything other than a DWORD fails the unboxing cast and falls
                // back to 0, as does any other read error.
                m_lLogType = (int)rk.GetValue("ASLoggingType", 0);
            }
            catch(Exception)
            {
                m_lLogType = 0;
            }

            try
            {
                // Convert.ToBoolean takes the DWORD 1 or the string "True" as true. A string such
                // as "1" throws FormatException, so the setting ends up false.
                m_bVerboseLogging = Convert.ToBoolean(rk.GetValue("ASLoggingVerbose", false));
            }
            catch(Exception)
            {
                m_bVerboseLogging = false;
            }

            rk.Close();
            return (true);
        }

        public bool Save()
        {
            RegistryKey rk = null;
            try
            {
                String      strRegGlobalKey = "Software\\Priveren\\IMail\\Global";

                // The second argument opens the key writable; without it SetValue would throw.
                rk = Registry.LocalMachine.OpenSubKey(strRegGlobalKey, true );
            }
            catch( Exception ex )
            {
                if( rk != null )
                {
                    rk.Close();
                }
                throw( ex );
            }

            if (rk == null)
            {
                throw new IMailAppException(ErrorCode.OpenGlobalRegKeyErr);
            }

            try
            {
                rk.SetValue("ASLoggingType", m_lLogType );
                // SetValue picks the kind from the type: the int goes in as a DWORD and the bool
                // as the string "True" or "False", which Load's Convert.ToBoolean reads back.
                rk.SetValue("ASLoggingVerbose", m_bVerboseLogging);
            }
            catch( Exception ex )
            {
                rk.Close(); // cleanup - note that it has to be in both
                throw( ex );
            }

            rk.Close(); 
            return (true);
        }
    }

    public abstract class IMailAntiSpamFilterBase : System.MarshalByRefObject
    {
        protected bool   m_bInit;
        /// <summary>
        /// 2 is the action used until Load reads a stored one, and it is also Load's fallback; only
        /// actions 1 and 3 carry a recipient.
        /// </summary>
        protected int      m_lOnMatchAction = 2;
        protected bool    m_bModifySubject;
        protected string  m_strPrefix;
        protected string   m_strSubject = String.Empty;
        protected string   m_strRecipient = String.Empty;
        protected string  m_strDomainName;

        public int OnMatchAction
        {
            get
            {
                return (m_lOnMatchAction);
            }

            set
            {
                m_lOnMatchAction = value;
            }
        }

        public bool EnableModifySubject
        {
            get
            {
                return (m_bModifySubject);
            }

            set
            {
                m_bModifySubject = value;
            }
        }

        public string Subject
        {
            get
            {
                return (m_strSubject);
            }

            set
            {
                m_strSubject = value;
            }
        }

        public string Recipient
        {
            get
            {
                return (m_strRecipient);
            }

            set
            {
                m_strRecipient = value;
            }
        }

        /// <summary>
        /// Write-only; Load and Save use it to build the domain's key path.
        /// </summary>
        public string DomainName
        {
            set
            {
              m_strDomainName = value;
            }
        }

        public IMailAntiSpamFilterBase(string strPrefix)
        {
            m_strPrefix = strPrefix;
            m_strDomainName = String.Empty;
        }

        public IMailAntiSpamFilterBase(string strPrefix, string strDomainName)
        {
            m_strPrefix = strPrefix;
            m_strDomainName = strDomainName;
        }

        public bool Load()
        {
            // The domain must be set before loading. A null name passed to the second constructor
            // throws NullReferenceException here instead of NoDomainInContext.
            if (m_strDomainName.Length == 0)
            {
                throw new IMailAppException(ErrorCode.NoDomainInContext);
            }

            RegistryKey rk = null;
            try
            {
                String      strRegDomainKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName;

                // Because the subclass reads its values first, it runs even when the prefix check
                // below then fails.
                rk = Registry.LocalMachine.OpenSubKey(strRegDomainKey);

                // Let child classes read their specific settings first
                Load(ref rk);
            }
            catch
            {
                if( rk != null )
                {
                    rk.Close();
                }
                // The bare throw rethrows with the original stack once the key is closed.
                throw;
            }

            if (m_strPrefix.Length == 0)
            {
                rk.Close();
                throw new IMailAppException(ErrorCode.NoPrefix);
            }

            try
            {
                m_lOnMatchAction = (int)rk.GetValue(m_strPrefix + "_OnMatchAction", 2);
            }
            catch (Exception)
            {
                m_lOnMatchAction = 0x2;
            }

            if (m_lOnMatchAction == 1)             // Remote forward
            {
                try
                {
                    m_strRecipient = rk.GetValue(m_strPrefix + "_ForwardTo", "root-bulk").ToString();
                }
                catch (Exception)
                {
                    m_strRecipient = "root-bulk";
                }
            }
            else if (m_lOnMatchAction == 3)       // Bulk folder
            {
                try
                {
                    m_strRecipient = rk.GetValue(m_strPrefix + "_ForwardTo", "bulk").ToString();
                }
                catch (Exception)
                {
                    m_strRecipient = "bulk";
                }
            }
            else                                 // All other options - there is no recipient value
            {
                // Because the recipient is cleared here, a Save after this Load writes an empty
                // _ForwardTo value.
                m_strRecipient = string.Empty;
            }

            try
            {
                m_bModifySubject = Convert.ToBoolean(rk.GetValue(m_strPrefix + "_ModifySubject", false));
            }
            catch (Exception)
            {
                m_bModifySubject = false;
            }

            if (m_bModifySubject == true)
            {
                // The comparisons below are case-sensitive. A prefix that is not one of the five
                // listed, or differs only in case, keeps an empty default subject.
                String      strDefaultSubject = String.Empty;

                // Here we set the default value we will use - these are hard-coded defaults from the original code

                if (String.Compare(m_strPrefix, "PF", false) == 0)
                {
                    strDefaultSubject = "X-IMail-SPAM-Phrase";
                }
                else if (String.Compare(m_strPrefix, "SF", false) == 0)
                {
                    strDefaultSubject = "X-IMail-SPAM-Statistical";
                }
                else if (String.Compare(m_strPrefix, "BMH", false) == 0)
                {
                    strDefaultSubject = "X-IMail-SPAM-Broken-MIME-Header";
                }
                else if (String.Compare(m_strPrefix, "Features", false) == 0)
                {
                    strDefaultSubject = "X-IMail-SPAM-HTML-Features";
                }
                else if (String.Compare(m_strPrefix, "UrlDBL", false) == 0)
                {
                    strDefaultSubject = "X-IMail-SPAM-URL-DBL";
                }

                try
                {
                    m_strSubject = rk.GetValue(m_strPrefix + "_Subject", strDefaultSubject).ToString();
                }
                catch (Exception)
                {
                    m_strSubject = strDefaultSubject;
                }
            }
            else
            {
                // With subject modification off the subject is dropped, so a later Save stores an
                // empty _Subject.
                m_strSubject = String.Empty;
            }

            rk.Close();
            return (true);

        }
        /// <summary>
        /// Receives the domain key as Load() opened it, read-only, or null when the domain key does
        /// not exist. The base closes the key afterwards.
        /// </summary>
        public abstract bool Load(ref RegistryKey domainKey);

        public virtual bool OnSuccessfulLoad()
        {
            return (true);
        }

        public bool Save()
        {
            if (m_strDomainName.Length == 0)
            {
                throw new IMailAppException(ErrorCode.NoDomainInContext);
            }

            RegistryKey rk = null;
            try
            {
                String      strRegDomainKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName;

                // Opened writable so that both the subclass and the four writes below can set
                // values.
                rk = Registry.LocalMachine.OpenSubKey(strRegDomainKey, true);

                // Let child classes save their specific settings first
                Save(ref rk);
            }
            catch
            {
                if( rk != null )
                {
                    rk.Close();
                }
                throw;
            }

            if (m_strPrefix.Length == 0)
            {
                rk.Close();
                throw new IMailAppException(ErrorCode.NoPrefix);
            }

            try
            {
                // Action and recipient are written together, so an action other than 1 or 3 stores
                // an empty _ForwardTo. The bool goes in as the string "True" or "False".
                rk.SetValue(m_strPrefix + "_OnMatchAction", m_lOnMatchAction);
                rk.SetValue(m_strPrefix + "_ForwardTo", m_strRecipient);
                rk.SetValue(m_strPrefix + "_ModifySubject", m_bModifySubject);
                rk.SetValue(m_strPrefix + "_Subject", m_strSubject);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                // The key is closed in finally whether the writes succeed or throw.
                rk.Close();  // cleanup
            }

            // Reached only when every write succeeded; its result becomes Save's result.
            return (OnSuccessfulSave());
        }
        public abstract bool Save(ref RegistryKey domainKey);

        public abstract bool OnSuccessfulSave();
    }
}
