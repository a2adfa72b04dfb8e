/*
 * Reads a queued mail control file lazily. The constructor only stores the path, and the first
 * property access other than FilePath calls Load, which parses the file once, line by line, keyed
 * on each line's first character. Recipients combine the file's R lines with its Z rule lines,
 * with the angle brackets removed. Setters call Load before assigning, so a later first load
 * cannot overwrite the new value. Delete removes both the control file and the body file it names.
 */
using System;
using System.ServiceProcess;
using System.Collections;
using System.Text;
using System.IO;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for SpoolFile.
	/// </summary>
	public class SpoolFile : System.MarshalByRefObject
	{
		// recipient array (exist on file)
		ArrayList RecipientArray = new ArrayList();

		// xrecipient array (exist on file)
		ArrayList XRecipientArray = new ArrayList();

		// rule recipient array (does not exist on file)
		ArrayList RuleRecipients = new ArrayList();

		/// <summary>
		/// Set at the start of Load, so the file is parsed at most once, even if parsing fails.
		/// </summary>
		bool bLoaded = false;
		bool bWaiting = false;
		string strName = "";
		string strList = null;
		int nTries = 0;
		int nRenames = 0;
		bool bAVScanned = false;
		bool bASScanned = false;
		bool bABScanned = false;
		string strEnv = null;
		string strBodyFile = null;
		string strAuthedUser = null;
		string strSender = null;
		string strHost = null;
		string strRemoteIP = null;
		string strHELO = null;
		string strPath = null;
		DateTime dtCreated;

		public SpoolFile()
		{
		}

		public string RecipientsString
		{
			get
			{
				ArrayList Recipients = this.Recipients;
				StringBuilder sb = new StringBuilder();

				Load();

				foreach(string Recipient in Recipients)
				{
					sb.Append(Recipient);
					sb.Append(", ");
				}

				String temp = sb.ToString();
				// Joined with ", " and the trailing separator trimmed, e.g. a@x and b@y give "a@x,
				// b@y"; no recipients give an empty string.
				temp = temp.TrimEnd( new char[] { ' ', ',' } );

				return(temp);
			}
		}

		public ArrayList Recipients
		{
			get
			{
				// A new list is built on each call, so editing it changes nothing stored here; R
				// recipients come before Z rule recipients.
				ArrayList list = new ArrayList();
				Load();

				foreach(string str in RecipientArray)
				{
					string strAddress;

					// TrimStart and TrimEnd remove every leading '<' and trailing '>', e.g. <a@x>
					// gives a@x.
					strAddress = str.TrimStart('<');
					strAddress = strAddress.TrimEnd('>');

					list.Add(strAddress);
				}

				foreach(string str in RuleRecipients)
				{
					string strAddress;

					strAddress = str.TrimStart('<');
					strAddress = strAddress.TrimEnd('>');

					list.Add(strAddress);
				}

				return list;
			}
		}

		public bool Waiting
		{
			get
			{
				Load();
				return bWaiting;
			}
		}

		public bool Processing
		{
			get
			{
				Load();
				return bWaiting != true;
			}
		}

		public string ListOwner
		{
			get
			{
				Load();
				return strList;
			}
			set
			{
				Load();
				strList = value;
			}
		}

		public int Tries
		{
			get
			{
				Load();
				return nTries;
			}
			set
			{
				Load();
				nTries = value;
			}
		}

		public int Renames
		{
			get
			{
				Load();
				return nRenames;
			}
			set
			{
				Load();
				nRenames = value;
			}
		}

		public bool AVScanned
		{
			get
			{
				Load();
				return bAVScanned;
			}
			set
			{
				Load();
				bAVScanned = value;
			}
		}

		public bool ASScanned
		{
			get
			{
				Load();
				return bASScanned;
			}
			set
			{
				Load();
				bASScanned = value;
			}
		}

		public bool ABScanned
		{
			get
			{
				Load();
				return bABScanned;
			}
			set
			{
				Load();
				bABScanned = value;
			}
		}

		public string Environment
		{
			get
			{
				Load();
				return strEnv;
			}
			set
			{
				Load();
				strEnv = value;
			}
		}

		public string BodyPath
		{
			get
			{
				Load();
				return strBodyFile;
			}
			set
			{
				Load();
				strBodyFile = value;
			}
		}

		public string AuthedUser
		{
			get
			{
				Load();
				return strAuthedUser;
			}
			set
			{
				Load();
				strAuthedUser = value;
			}
		}

		public string Sender
		{
			get
			{
				Load();
				return strSender;
			}
			set
			{
				Load();
				strSender = value;
			}
		}

		public string Host
		{
			get
			{
				Load();
				return strHost;
			}
			set
			{
				Load();
				strHost = value;
			}
		}

		public string RemoteIP
		{
			get
			{
				Load();
				return strRemoteIP;
			}
			set
			{
				Load();
				strRemoteIP = value;
			}
		}

		public string HELO
		{
			get
			{
				Load();
				return strHELO;
			}
			set
			{
				Load();
				strHELO = value;
			}
		}

		public string Name
		{
			get
			{
				Load();
				return strName;
			}
			set
			{
				Load();
				strName = value;
			}
		}

		public string FilePath
		{
			get
			{
				// Does not call Load, so reading or setting the path never parses the file.
				return strPath;
			}
			set
			{
				strPath = value;
			}
		}

		public DateTime Created
		{
			get
			{
				// Stays the default DateTime when the file does not exist.
				Load();
				return dtCreated;
			}
		}

		public void Delete()
		{
			// The body file is named inside the queue file, so it is read first.
			Load();
			// Both deletes share one try, so a failure on the control file skips the body file,
			// and a body name never read makes the second call fail silently.
			try
			{
				File.Delete(strPath);
				File.Delete(strBodyFile);
			}
			catch
			{
			}
		}

		public SpoolFile(string strFile)
		{
			strPath = strFile;
		}

		private void Load()
		{
			if(bLoaded) 
				return;

			// Marked loaded before reading, so a missing or unreadable file is not retried and the
			// fields keep their defaults.
			bLoaded = true;
			strName = Path.GetFileName(strPath);

			StreamReader sr = null;
			try
			{
				if(File.Exists(strPath))
				{
					dtCreated = File.GetCreationTime(strPath);
				}
				else return;

				// An extension containing '~' means the file is being processed: x.abc~ gives
				// Waiting false and x.abc gives true. A missing file returns before this point,
				// leaving Waiting false.
				if(Path.GetExtension(strPath).IndexOf('~') >= 0) bWaiting = false;
				else bWaiting = true; 

				sr = File.OpenText(strPath);

				string strLine;
				// Holds an N line's value until the next R line, so XRecipientArray stays
				// index-aligned with RecipientArray, with an empty string for each recipient that
				// had no N line.
				string strNextRecipientPrefix = "";

				while((strLine = sr.ReadLine()) != null)
				{
					if(strLine.Length <= 0)
						continue;

					char cType = strLine[0];

					switch(cType)
					{
						case 'E':
							strEnv = strLine.Substring(1);
							break;
						case 'O':
							// TryParse sets the value to 0 when the text is not a number.
							int.TryParse(strLine.Substring(1), out nRenames);
							break;
						case 'N':
							int nPos;
							// Takes the text after the first colon, e.g. Nabc:def gives def;
							// without a colon the whole rest of the line is used.
							if ((nPos = strLine.IndexOf(':')) >= 0 )
								strNextRecipientPrefix = strLine.Substring(nPos + 1);
							else
								strNextRecipientPrefix = strLine.Substring(1);
							break;
						case 'V':
							int nTmp;
							int.TryParse(strLine.Substring(1), out nTmp);
							// Only an exact 1 counts as scanned; any other number or unparsable
							// text gives false.
							bAVScanned = (nTmp == 1);
							break;
						case 'X':
							int.TryParse(strLine.Substring(1), out nTmp);
							bASScanned = (nTmp == 1);
							break;
						case 'Y':
							int.TryParse(strLine.Substring(1), out nTmp);
							bABScanned = (nTmp == 1);
							break;
						case 'Q':
							strBodyFile = strLine.Substring(1);
							break;
						case 'A':
							strAuthedUser = strLine.Substring(1);
							break;
						case 'S':
							strSender = strLine.Substring(1);
							strSender = strSender.TrimEnd('>');
							strSender = strSender.TrimStart('<');
							break;
						case 'H':
							strHost = strLine.Substring(1);
							break;
						case 'T':
							int.TryParse(strLine.Substring(1), out nTries);
							break;
						case 'R':
							RecipientArray.Add(strLine.Substring(1));
							XRecipientArray.Add(strNextRecipientPrefix);
							strNextRecipientPrefix = "";
							break;
						case 'Z':
							RuleRecipients.Add(strLine.Substring(1));
							break;
						case 'L':
							strList = strLine.Substring(1);
							break;
						case 'B':
							strRemoteIP = strLine.Substring(1);
							break;
						case 'U':
							strHELO = strLine.Substring(1);
							break;
						default:
							break;
					}
				}

				sr.Close();
			}
			catch
			{
				// Closes the reader on error; fields parsed before the failure keep their values.
				if(sr != null)
					sr.Close();
			}
		}
	}
}
