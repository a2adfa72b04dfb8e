using System;
using System.Text;
using Microsoft.Win32;
using System.Threading;
using System.IO;

namespace IMailAPI_NET
{
    /// <summary>
    /// --------------------------------------------------------------------------
    /// Class Name:		IMailABMsg
    /// 
    /// IMail AntiSpam Attachment Blocking Message .NET class.  This class 
    /// contains the Attachment Blocking Message attribute and methods.
    /// This class inherits from the IMailAntiSpamBaseEx class in order to 
    /// manupulate AntiVirus and AntiSpam data in the Registry.
    /// 
    /// Notes:  This class only works with the local host machine for Configuration.
    /// Note 2: The main Registry key is HKEY_LOCAL_MACHINE\Software\Priveren\IMail\Domains\<DomainName>
    /// 
    /// --------------------------------------------------------------------------
    /// </summary>
    public class IMailABMsg : IMailAntiSpamBaseEx
    {
        /// <summary>
        /// This header is written in front of every saved message. OnSuccessfulLoad skips exactly
        /// this many bytes, so any change here must keep its length in step with files already on
        /// disk. Every character is ASCII, so its char count equals its byte count.
        /// </summary>
        private const string m_strABMsgHeader = "Content-Type: text/plain;\r\n  charset=\"utf-8\"\r\nContent-Transfer-Encoding: 8bit\r\n\r\n";
		/// <summary>
		/// Default text used whenever no readable message file exists. %c is left as written in the
		/// text.
		/// </summary>
		private const string m_strABMsgBody = "Due to an email security policy, an attachment named %c was removed from this message.\r\n\r\nShould you have any questions, please contact your mail administrator for more information.\r\n";

		// Attachment Blocking Message Settings
        protected int		m_lUse = 1;

		protected string m_strTopDir = string.Empty;
		protected string m_strMessage = string.Empty;
		

        /// ----------------------------------------------------
        /// <function>IMailABMsg</function>
        /// <summary>Constructor</summary>
        /// ----------------------------------------------------
		public IMailABMsg() : base()
		{
		}

        /// ----------------------------------------------------
        /// <function>IMailABMsg</function>
        /// <summary>Constructor</summary>
        /// <param name="strDomainName">Domain Name (Domains only, not user or alias name)</param>
        /// ----------------------------------------------------
        public IMailABMsg(string strDomainName) : base(strDomainName)
		{
			// Loading from the domain name runs the base class load, which calls Load(ref
			// RegistryKey) and then OnSuccessfulLoad.
			this.Load();
		}

        /// ----------------------------------------------------
        /// <attribute>Use</attribute>
        /// <summary>
        /// (get/set) used to turn this service on and off
        /// Setting this attribute to 1 on the SERVER level
        /// will turn this service on GLOBALLY - disregarding the setting on the
        /// DOMAIN LEVEL.
        /// Setting this attribute to 2 on the DOMAIN LEVEL will
        /// turn this service off FOR THIS DOMAIN only.
        /// <i>Valid Attribute Settings</i>
        /// 	<dl>
        /// 		<dd>1 On - Use As Set on SERVER level</dd>
        /// 		<dd>2 Off - Use As Set on DOMAIN level </dd>
        /// 		</dl></summary>
        /// <value>1 - Use this service on GLOBALLY, 2 - Use this service FOR ONLY an individual domain (if on the domain level)</value>
        /// ----------------------------------------------------
        public int Use
        {
            get
            {
                return m_lUse;
            }
            set
            {
                // Only 1 and 2 are accepted. Anything else throws error 6 and leaves the current
                // value unchanged.
                if (value != 1 && value != 2)
                {
                    throw (new IMailAppException(ErrorCode.ABMsgUseInvalid));
                }
                m_lUse = value;
            }
        }

        /// ----------------------------------------------------
        /// <attribute>Message</attribute>
        /// <summary>
        /// (get/set) contains the Attachment Blocking Message
        /// </summary>
        /// <value>Attachment Blocking Message</value>
        /// ----------------------------------------------------
		public string Message
		{
			get
			{
				return m_strMessage;
			}
			set
			{
				m_strMessage = value;
			}
		}

		public bool SaveMessage()
		{
			// With Use == 1 a domain other than the primary one reads the primary domain's message,
			// so its own would never be read back: saving is refused with error 4.
			if(m_lUse == 1 && String.Compare(m_strDomainName, m_strPrimaryDomainName, true) != 0)
			{
				throw(new IMailAppException(ErrorCode.ABMsgPrimaryMsgSave));
			}
			if(m_strDomainName.Length == 0)
			{
				throw(new IMailAppException(ErrorCode.NoDomainInContext));
			}
            // opening up the TopDir attribute of the domain.
			string strKey = "Software\\Priveren\\IMail\\Domains\\" + m_strDomainName;
            RegistryKey aCurrentKey = null;
			
            try
            {
				// OpenSubKey opens the key read-only, which is enough here because only TopDir is
				// read.
				aCurrentKey = Registry.LocalMachine.OpenSubKey(strKey);
			}
			catch (Exception e)
			{
				if(aCurrentKey != null)
				{
					aCurrentKey.Close();
				}
				throw e;
			}

			if(aCurrentKey == null)
			{
				throw(new IMailAppException(ErrorCode.OpenDomainRegKeyErr));
			}
			
			string strMsgFile = string.Empty;
			try
			{
				// A missing TopDir value makes GetValue return null, and the resulting exception
				// closes the key before rethrowing.
				strMsgFile = aCurrentKey.GetValue("TopDir").ToString() + "\\ab-message.txt";
			}
			catch (Exception ex)
			{
				aCurrentKey.Close();
				throw ex;
			}
			aCurrentKey.Close();
			string strMsgText = m_strABMsgHeader + m_strMessage;
			// Named mutex shared with OnSuccessfulLoad, so a read never sees a half-written file.
			// The name is case-sensitive, so callers must spell the domain the same way.
			string strMutex = m_strDomainName + "-abmsg";
            Mutex aMutex = new Mutex(false, strMutex);
            aMutex.WaitOne();

            // CreateText writes UTF-8 without a byte-order mark. That matches the header's charset
            // and the fixed header offset used when reading back. The writer and the mutex are
            // released even when the write fails.
            try
            {
                using (StreamWriter strm = File.CreateText(strMsgFile))
                    strm.Write(strMsgText);
            }
            finally
            {
                aMutex.ReleaseMutex();
                aMutex.Close();
            }


            EventWaitHandle abEvent = null;
			try
			{
				// The event name is lower-cased, unlike the mutex name. A listener must create the
				// event with the lower-case domain.
				string strEvent = "abhi-" + m_strDomainName.ToLower();
                // OpenExisting throws when no listener has created the event. The empty catch
                // makes the notification optional, and the save still returns true.
                abEvent = EventWaitHandle.OpenExisting(strEvent);
                abEvent.Set();

			}
			catch (Exception)
			{
			}
			if (abEvent != null)
			{
				abEvent.Close();
			}

			return true;
		}

        /// ----------------------------------------------------
        /// <function>Load</function>
        /// <summary>
        /// Called to load the class from the RegistryKey
        /// Currently this class only works with the local machine.
        /// </summary>
        /// <param name="domainKey">RegistryKey (reference) of the domain being configured.</param>
        /// <returns>true if successfully loaded</returns>
        /// ----------------------------------------------------
        public override bool Load(ref RegistryKey domainKey)
		{
			if(domainKey == null)
			{
				throw(new IMailAppException(ErrorCode.OpenDomainRegKeyErr));
			}
			try
			{
				// Convert.ToInt32 accepts both a DWORD and a numeric string. Out-of-range or
				// unreadable values fall back to 1.
				m_lUse = Convert.ToInt32(domainKey.GetValue("ABM_Use",1));
				if(m_lUse != 1 && m_lUse != 2)
				{
					m_lUse = 1;
				}
			}
			catch(Exception)
			{
				m_lUse = 1;
			}

            // opening up the TopDir attribute of the domain.
            m_strTopDir = string.Empty;
			// For Use == 1 the message file is read from the primary domain's TopDir; otherwise
			// the domain's own TopDir is used.
			if(m_lUse == 1)
			{

				// m_strPrimaryDomainName comes from the base class. If the key does not exist,
				// OpenSubKey returns null, and the GetValue call below throws
				// NullReferenceException before any close.
				string strKey = "Software\\Priveren\\IMail\\Domains\\" + m_strPrimaryDomainName;
                RegistryKey aCurrentKey = null;
                                
                try
                {
                    aCurrentKey = Registry.LocalMachine.OpenSubKey(strKey);
                }
				catch (Exception e)
				{
					if(aCurrentKey != null)
					{
						aCurrentKey.Close();
					}
					throw e;
				}
				try
				{
					m_strTopDir = aCurrentKey.GetValue("TopDir").ToString();
				}
				catch (Exception ex)
				{
					aCurrentKey.Close();
					throw ex;
				}
				aCurrentKey.Close();
			}
			else
			{
				try
				{
					m_strTopDir = domainKey.GetValue("TopDir").ToString();
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}

			return true;
		}

		public override bool OnSuccessfulLoad()
		{
			// Cleared first so that any exception thrown below leaves no stale text from an
			// earlier load.
			m_strMessage = string.Empty;
			// An empty TopDir means Load did not resolve a folder. This throws error 5 instead of
			// falling back to the default message.
			if(m_strTopDir.Length == 0)
			{
				throw(new IMailAppException(ErrorCode.NoTopDir));
			}

            string strMsgFile = m_strTopDir + "\\ab-message.txt";
            if (!File.Exists(strMsgFile))
            {
                m_strMessage = m_strABMsgBody;
            }
            else
            {
                // Must match the mutex name used by SaveMessage.
                string strMutex = m_strDomainName + "-abmsg";
                 byte[] byaData = null;
                 try
                 {
                     FileInfo aFinfo = new FileInfo(strMsgFile);
                     if (aFinfo != null)
                     {
                         // The buffer holds only the body. A file shorter than the header makes
                         // the length negative; the allocation then throws, the empty catch
                         // swallows it, and the default message is used instead. Example: a
                         // 90-byte file with a 75-byte header gives a 15-byte buffer.
                         byaData = new byte[aFinfo.Length - m_strABMsgHeader.Length];
                     }
                 }
                 catch (Exception)
                 {
                 }
                 // A null buffer means the size could not be taken, so the default body stands in
                 // for the file contents.
                 if(byaData == null)
                 {
					m_strMessage = m_strABMsgBody;
                    return true;
                 }
                    
                 Mutex aMutex = null;
                 FileStream fs = null;
                 try
                 {

                     aMutex = new Mutex(false, strMutex);
                     aMutex.WaitOne();
                     fs = File.Open(strMsgFile, FileMode.Open, FileAccess.Read);
                     // Skips the header bytes written by SaveMessage. This assumes the header was
                     // written as single-byte characters with no byte-order mark.
                     fs.Seek(m_strABMsgHeader.Length, SeekOrigin.Begin);
                     // A single Read may return fewer bytes than requested. Any bytes not filled
                     // remain zero and are decoded as null characters.
                     int iRead = fs.Read(byaData, 0, byaData.Length);
                     // Reading 0 bytes means the file holds only a header, so the default text is
                     // used instead of an empty message.
                     if (iRead == 0)
                     {
                         fs.Close();
						m_strMessage = m_strABMsgBody;
                         aMutex.ReleaseMutex();
						return true;
                     }
                     fs.Close();
                     aMutex.ReleaseMutex();

                     // Converts UTF-8 to UTF-16 bytes and then decodes them. This gives the same
                     // result as Encoding.UTF8.GetString(byaData).
                     byte[] byaUTFData = Encoding.Convert(Encoding.GetEncoding("utf-8"), Encoding.Unicode, byaData);
                     m_strMessage = Encoding.Unicode.GetString(byaUTFData);
                 }
                 catch (Exception )
                 {
                     if (fs != null)
                     {
                         fs.Close();
                     }
                     if (aMutex != null)
                     {
                         // ReleaseMutex throws if this thread does not own the mutex, for example
                         // when the mutex constructor or WaitOne failed after aMutex was assigned.
                         aMutex.ReleaseMutex();
                     }
					m_strMessage = m_strABMsgBody;
					return true;
				 }
                 finally
                 {
                     if (aMutex != null)
                         aMutex.Close();
                 }
			}
			return true;
		}

        /// ----------------------------------------------------
        /// <summary>
        /// Called to Save the class to the Registry
        /// </summary>
        /// <param name="domainKey">RegistryKey (reference) to the domain key being configured</param>
        /// <returns>true if successful</returns>
        /// ----------------------------------------------------
        public override bool Save(ref RegistryKey domainKey)
		{
			if(domainKey == null)
			{
				throw(new IMailAppException(ErrorCode.OpenDomainRegKeyErr));
			}

			try
			{
				// Only ABM_Use is persisted here. The message text is written to the file solely
				// by SaveMessage.
				domainKey.SetValue("ABM_Use",m_lUse);
			}
			catch (Exception ex)
			{
				throw ex;
			}

            return true;
        }


        public override bool OnSuccessfulSave()
        {
            return true;
        }
    }
}
