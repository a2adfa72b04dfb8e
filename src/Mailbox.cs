/*
 * Wraps a native mailbox library so that one mailbox file can be read and changed through its full
 * path. Header values come from GetMailboxInfo into sHelper and are cached against the file's last
 * write time, and most property getters refresh that cache before they answer. Message operations
 * pass the full path to the native calls, and the flag setters load a single MbxMessage, change it
 * and save it. Delete and Rename also handle the companion .uid and .xml files, and when
 * IsDirectory is set, the folder that shares the mailbox's root name.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Collections;
using System.Runtime.InteropServices;
namespace IMailAPI_NET{
	/// <summary>
	/// This is the basic interface to the mailbox files being accessed.
	/// </summary>
	public class Mailbox : System.MarshalByRefObject, IComparable, IComparer{

		#region DLL Imports
		
		/// <summary>
		/// As used below, GetMailboxInfo and MbxRename report success as 1, the delete calls as any
		/// positive value, and AddMbxMessage returns the new message ID with 0 meaning failure.
		/// </summary>
		[DllImport("mailbox.dll")]
		private static extern int GetMailboxInfo(string strFullPath, ref MailboxHelper sHelper);
		[DllImport("mailbox.dll")]
		private static extern uint AddMbxMessage(string strMbx, string strMsg);
		[DllImport("mailbox.dll")]
		private static extern int MbxDeleteMessages(string strFullPath, StringBuilder strList, bool bByUIDL);
		[DllImport("mailbox.dll")]
		private static extern int MbxRename(string strOld, string strNew);
		[DllImport("mailbox.dll")]
		private static extern int DeleteAllMsgs(string strMbx);

		#endregion DLL Imports

		#region Members
		//members
		private bool bLoaded = false;

		private string strFullPath;		// path and name of mailbox with .mbx extension
		private string strRelativePath;	// without domain path

		private string strName;			// Name of the mailbox itself

		/// <summary>
		/// Set only through IsDirectory; it decides whether Delete and Rename also remove or move
		/// the folder named after the mailbox root.
		/// </summary>
		private	bool bDirectory = false;

		// Mailbox file content table
		private DateTime TimeStamp = new DateTime();
		/// <summary>
		/// Holds the cached header values; TimeStamp is the file's write time at the last
		/// successful read, so a reload happens only when that time changes.
		/// </summary>
		private MailboxHelper sHelper = new MailboxHelper();
		#endregion Members

		public Mailbox(){}
		
		/// <summary>
		/// Standard constructor.
		/// </summary>
		public Mailbox(string strPath)
		{
			// Loading uses the argument, so it works before strFullPath is assigned; bLoaded is
			// still false here, so the native library is always queried.
			bLoaded = LoadMailbox(strPath);

			strFullPath = string.Copy(strPath);
			strRelativePath = string.Empty;
			// Strip down the name from the path
			int nCharPos = strFullPath.LastIndexOfAny(new char[] {'\\', '/'});
			string strMbxName;
			// Example: "C:\mail\dom\Inbox.MBX" gives "Inbox.MBX" after the last separator, and the
			// case-insensitive extension check gives the name "Inbox"; "Inbox.txt" would keep its
			// extension.
			if (nCharPos >= 0){
				++nCharPos;
				strMbxName = strFullPath.Substring(nCharPos);
			}
			else
				strMbxName = strFullPath;
			nCharPos = strMbxName.LastIndexOf('.');
			if ((nCharPos >= 0) && (string.Compare(strMbxName.Substring(nCharPos+1), "mbx", true) == 0))
				strMbxName = strMbxName.Substring(0, nCharPos);
			strName = strMbxName;
		}

		/// <summary>
		/// Extended constructor. Users are allowed to create a mailbox object with relative path
		/// to minimize recalculation in the application.
		/// </summary>
		public Mailbox(string strPath, string strRPath)
		{
			// Same name derivation as the one-argument constructor, but the relative path is
			// stored as given rather than left empty.
			bLoaded = LoadMailbox(strPath);

			strFullPath = strPath;
			strRelativePath = strRPath;

			// Strip down the name from the path
			string strMbxName;
			int nCharPos = strFullPath.LastIndexOfAny(new char[] {'\\', '/'});
			if (nCharPos >= 0){
				++nCharPos;
				strMbxName = strFullPath.Substring(nCharPos);
			}
			else
				strMbxName = strFullPath;
			nCharPos = strMbxName.LastIndexOf('.');
			if ((nCharPos >= 0) && (string.Compare(strMbxName.Substring(nCharPos+1), "mbx", true) == 0))
				strMbxName = strMbxName.Substring(0, nCharPos);
			strName = strMbxName;
		}

		

		/// <summary>
		/// The source file is deleted only when the native call returns a nonzero ID, and a failed
		/// delete is ignored, so the ID is still returned.
		/// </summary>
		public uint AddMessageFile(string strMsgFile){
			uint uiID = 0;
			uiID = AddMbxMessage(this.strFullPath, strMsgFile);
			if (uiID > 0){
				try{
					File.Delete(strMsgFile);
				}
				catch (Exception){}
			}
			return uiID;
		}

		/// <summary>
		/// Each setter loads the message by UIDL, changes one flag and saves it; it returns false
		/// if the message can't be built or the save fails.
		/// </summary>
		public bool SetMessageReceipt(uint uiUIDL, bool bValue){
			MbxMessage msg = GetMessage(uiUIDL, true);
			if (msg != null){
				msg.FlagReceipt = bValue;
				return msg.SaveFlags();
			}
			else
				return false;
		}
		public bool SetMessageReread(uint uiUIDL, bool bValue){
			MbxMessage msg = GetMessage(uiUIDL, true);
			if (msg != null){
				msg.FlagReread = bValue;
				return msg.SaveFlags();
			}
			else
				return false;
		}
		public bool SetMessageForwarded(uint uiUIDL, bool bValue){
			MbxMessage msg = GetMessage(uiUIDL, true);
			if (msg != null){
				msg.FlagForwarded = bValue;
				return msg.SaveFlags();
			}
			else
				return false;

		}
		public bool SetMessageFlagged(uint uiUIDL, bool bValue){
			MbxMessage msg = GetMessage(uiUIDL, true);
			if (msg != null){
				msg.FlagFlagged = bValue;
				return msg.SaveFlags();
			}
			else
				return false;

		}
		public bool SetMessageDraft(uint uiUIDL, bool bValue){
			MbxMessage msg = GetMessage(uiUIDL, true);
			if (msg != null){
				msg.FlagDraft = bValue;
				return msg.SaveFlags();
			}
			else
				return false;

		}
		public bool SetMessageAttached(uint uiUIDL, bool bValue){
			MbxMessage msg = GetMessage(uiUIDL, true);
			if (msg != null){
				msg.FlagAttached = bValue;
				return msg.SaveFlags();
			}
			else
				return false;

		}
		public bool SetMessageAnswered(uint uiUIDL, bool bValue){
			MbxMessage msg = GetMessage(uiUIDL, true);
			if (msg != null){
				msg.FlagAnswered = bValue;
				return msg.SaveFlags();
			}
			else
				return false;

		}
		public bool SetMessageRead(uint uiUIDL, bool bValue){
			MbxMessage msg = GetMessage(uiUIDL, true);
			if (msg != null){
				msg.FlagRead = bValue;
				return msg.SaveFlags();
			}
			else
				return false;

		}

		/// <summary>
		/// The text goes into a temporary file in the mailbox's folder, named from the current tick
		/// count; with ticks 12345 and path "C:\m\Inbox.mbx" the file is "C:\m\12345.msg". A path
		/// with no separator, or one only at index 0, puts the file at "\".
		/// </summary>
		public uint AddMessage(StringBuilder strMsg){
			uint lID = 0;
			string strMsgFile = strFullPath;
			int nSlashPos = strMsgFile.LastIndexOfAny(new char[] {'\\', '/'});
			if (nSlashPos > 0)
				strMsgFile = strMsgFile.Substring(0, nSlashPos+1);
			else
				strMsgFile = @"\";


			DateTime t = DateTime.Now;
			strMsgFile += t.Ticks + ".msg";


			try{
				using (StreamWriter sw = File.CreateText(strMsgFile))
					sw.Write(strMsg.ToString());

				lID = AddMbxMessage(strFullPath, strMsgFile);

				// The temporary file is removed whatever ID came back, and any exception,
				// including one from this delete, makes the result 0.
				File.Delete(strMsgFile);
			}
			catch(Exception){
				lID = 0;
			}

			return lID;
		}

		public uint AddMessage(string strMsg){
			StringBuilder sb = new StringBuilder(strMsg);
			return AddMessage(sb);
		}

		/// <summary>
		/// The root drops a case-insensitive ".mbx", so "D:\m\Inbox.mbx" removes Inbox.mbx,
		/// Inbox.uid and Inbox.xml. The path and name fields are cleared only if all three deletes
		/// succeed, while bLoaded is reset either way.
		/// </summary>
		public bool Delete(){
			bool bResult = false;
			string strRoot;
			
			int nDot = strFullPath.LastIndexOf('.');
			if ((nDot >= 0) && (string.Compare(strFullPath.Substring(nDot+1), "mbx", true) == 0))
				strRoot = strFullPath.Substring(0, nDot);
			else
				strRoot = strFullPath;
			string strUID = strRoot + ".uid";
			string strXML = strRoot + ".xml";
			try{
				File.Delete(strFullPath);
				File.Delete(strUID);
				File.Delete(strXML);
				bResult = true;

				// Empty out mailbox params to be consequently deleted by the caller
				strFullPath = "";
				strRelativePath = "";
				strName = "";
			}
			catch (Exception){}

			bLoaded = false;
			// For a directory mailbox, the folder with the same root name is removed recursively,
			// only once the files are deleted; a failure there makes the whole call return false.
			if (bDirectory && bResult){
				try{
					Directory.Delete(strRoot, true);
				}
				catch (Exception){
					bResult = false;
				}
			}
			return bResult;
		}

		/// <summary>
		/// The new name keeps only its last path segment, loses any ".mbx" and gets ".mbx" added
		/// back, then it is placed in the current folder; "x/Work.MBX" with "C:\m\Inbox.mbx" gives
		/// "C:\m\Work.mbx".
		/// </summary>
		public bool Rename(string strNewName){
			bool bResult = false;

			// Get a new name out of path
			int nCharPos = strNewName.LastIndexOfAny(new char[] {'\\', '/'});
			if (nCharPos >= 0)
				strNewName = strNewName.Substring(nCharPos+1);
			nCharPos = strNewName.LastIndexOf('.');
			if ((nCharPos >= 0) && (string.Compare(strNewName.Substring(nCharPos+1), "mbx", true) == 0))
				strNewName = strNewName.Substring(0, nCharPos);
			strNewName += ".mbx";

			string strNewPath = strFullPath;
			nCharPos = strNewPath.LastIndexOfAny(new char[] {'\\', '/'});
			if (nCharPos >= 0)
				strNewPath = strNewPath.Substring(0, nCharPos+1) + strNewName;
			else
				strNewPath = strNewName;

			//rename directory
			string dirName = null, dirNewName = null;
			if (bDirectory){
				// Assumes both paths contain a dot; the folder is moved before the file rename,
				// and a failed move fails the rename.
				nCharPos = strFullPath.LastIndexOf('.');
				dirName = strFullPath.Substring(0, nCharPos);
				nCharPos = strNewPath.LastIndexOf('.');
				dirNewName = strNewPath.Substring(0, nCharPos);
				try{
					Directory.Move(dirName, dirNewName);
                }
				catch(Exception){
					return false;
				}
 			}

			// Fields change only after a native success. The relative path keeps its folder part,
			// so "dom\Inbox.mbx" becomes "dom\Work.mbx" and Name becomes "Work".
			if (MbxRename(strFullPath, strNewPath) == 1){
				bResult = true;
				strFullPath = strNewPath;
				nCharPos	= strRelativePath.LastIndexOfAny(new char[] {'\\', '/'});
				if (nCharPos >= 0)
					strRelativePath = strRelativePath.Substring(0, nCharPos+1) + strNewName;
				else
					strRelativePath = strNewName;

				nCharPos = strNewName.LastIndexOf('.');
				if ((nCharPos >= 0) && (string.Compare(strNewName.Substring(nCharPos+1), "mbx", true) == 0))
					strName = strNewName.Substring(0, nCharPos);
				else
					strName = strNewName;
			}
			else if (bDirectory){
				// The folder goes back to its old name when the file rename fails.
				try{
					Directory.Move(dirNewName, dirName);
				}
				catch(Exception){}
			}
			return bResult;
		}

		/// <summary>
		/// IDs are joined with a trailing bar, so {3, 7} becomes "3|7|". The int cast turns values
		/// above int.MaxValue negative, so 4294967295 is written as "-1". The array isn't changed.
		/// </summary>
		public bool DeleteMessages(ref uint[] MsgIDs, bool bByUIDL){
			StringBuilder sb = new StringBuilder();

			int num;
			foreach (uint id in MsgIDs){
				num = (int)id;
				sb.Append(num);
				sb.Append("|");
			}

			return (MbxDeleteMessages(strFullPath, sb, bByUIDL) > 0);
		}

		/// <summary>
		/// The caller's list string goes to the native call as it is, with no reformatting.
		/// </summary>
		public bool DeleteMessages(string MsgIds, bool ByUIDL){
			return(MbxDeleteMessages(strFullPath, new StringBuilder(MsgIds), ByUIDL) > 0);
		}

		/// <summary>
		/// Any positive native result counts as success.
		/// </summary>
		public bool DeleteAllMessages()
		{
			if (DeleteAllMsgs(strFullPath)>0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Fills a caller-supplied object by pointing it at this mailbox before loading; the
		/// overload below builds a new one instead.
		/// </summary>
		public bool GetMessage(uint ID, ref MbxMessage cMessage, bool bByUIDL){
			cMessage.MBXPath = strFullPath;
			return cMessage.LoadInfo(ID, bByUIDL);
		}

		public MbxMessage GetMessage(uint ID, bool bByUIDL){
			return new MbxMessage(strFullPath, ID, bByUIDL);
		}

		/// <summary>
		/// Memory buffered load in case the file did not change since the last attempt
		/// </summary>
		private bool LoadMailbox(string strpath){
			// Once loaded, a re-read happens only when the write time differs. A failed re-read
			// clears bLoaded but still records the new time, so the same file state isn't retried.
			// When not loaded, the time is stored only on success, so each later call retries.
			if (bLoaded == true){
				DateTime t = File.GetLastWriteTime(strpath);
				if (DateTime.Compare(t, this.TimeStamp) != 0){
					bLoaded = (GetMailboxInfo(strpath, ref sHelper) == 1);
					this.TimeStamp = t;
				}
			}
			else{
				if (GetMailboxInfo(strpath, ref sHelper) == 1){
					this.bLoaded = true;
					this.TimeStamp = File.GetLastWriteTime(strpath);
				}
			}
			return this.bLoaded;
		}

		/// <summary>
		/// Each getter refreshes through LoadMailbox first; if loading fails, it returns whatever
		/// sHelper last held.
		/// </summary>
		public uint Size{get {
								bLoaded = LoadMailbox(strFullPath);
								return sHelper.ulSize;
							}}
		public uint DateCount {	get 
								{
									bLoaded = LoadMailbox(strFullPath);
									return sHelper.ulDateCount;
								}}
		public uint MessageCount{get {
										bLoaded = LoadMailbox(strFullPath);
										return sHelper.ulMessageCount;
									}}
		public uint LastAccess{get {
									bLoaded = LoadMailbox(strFullPath);
									return sHelper.ulLastAccess;
								}}
		/// <summary>
		/// Unlike the other header values, this one doesn't refresh and reflects the last load.
		/// </summary>
		public uint Flags
								{get {return sHelper.ulFlags;}}
		public uint LastRead {	get {
										bLoaded = LoadMailbox(strFullPath);
										return sHelper.ulLastRead;
									}}
		public uint Validity {get {
									bLoaded = LoadMailbox(strFullPath);
									return sHelper.ulValidity;
									}}
		public uint LastUIDL {get {
									bLoaded = LoadMailbox(strFullPath);
									return sHelper.ulLastUIDL;
									}}
		public uint UnreadCount {get {
										bLoaded = LoadMailbox(strFullPath);
										return sHelper.ulUnreadCount;
										}}
		public uint FirstUnread {get {
										bLoaded = LoadMailbox(strFullPath);
										return sHelper.ulFirstUnread;
									}}
		
		/// <summary>
		/// Setting the path doesn't reload or update Name; the next refreshing getter loads from
		/// the new path.
		/// </summary>
		public string FullPath		{get {return strFullPath;}		set {strFullPath = value;}}
		public string RelativePath	{get {return strRelativePath;}	set {strRelativePath = value;}}
		public bool IsDirectory		{get {return bDirectory;}		set {bDirectory = value;}}
		public string Name			{get {return strName;}}


		/// <summary>
		/// Both comparisons order mailboxes by full path, ignoring case; an argument that isn't a
		/// Mailbox becomes null through "as" and throws NullReferenceException.
		/// </summary>
		public int CompareTo(Object obj){
			return string.Compare(strFullPath, (obj as Mailbox).FullPath, true);
		}

		public int Compare(Object x, Object y){
			return String.Compare((x as Mailbox).FullPath, (y as Mailbox).FullPath, true);
		}
	}
}
