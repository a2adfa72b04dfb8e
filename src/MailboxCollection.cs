using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Net.Sockets;
using System.IO;
using System.Collections;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for MailboxCollection.
	/// </summary>
	
	public class MailboxCollection : System.MarshalByRefObject, System.Collections.IEnumerable
	{
		/// <summary>
		/// Kept sorted after loading; AddNew appends without re-sorting, so BinarySearch on it
		/// assumes the order still holds.
		/// </summary>
		private ArrayList MbxArray = new ArrayList();
		/// <summary>
		/// Holds the previous list only during Reload so FindMailboxes can reuse existing Mailbox
		/// objects for paths that still exist.
		/// </summary>
		private ArrayList OldMbxArray = new ArrayList();
		/// <summary>
		/// Number of leading characters cut from a full path to get the relative display path.
		/// </summary>
		private int nLenLocalPath;
		private bool bLoaded = false;
		private string strPath;

		[DllImport("mailbox.dll", EntryPoint="Create")]
			static extern int Create(string strNew);		

		public MailboxCollection(string strUser, string strDomain) {
			UserData cUser = new UserData(strDomain, strUser);		
			if(cUser.IsUserLoaded == true)
			{
				try{
					strPath = Path.GetFullPath(cUser.UserDir);
				}catch{
					strPath = cUser.UserDir;
				}
				this.strPath =	strPath.TrimEnd(new char[]{'\\'});
				nLenLocalPath = strPath.Length + 1; //Make sure we have a '\' at the end
				// bForceMain makes sure main.mbx exists at the top level before scanning.
				FindMailboxes(strPath,true);
				if(bLoaded)
				{
					MbxArray.Sort();
				}
			}
		}
	
		public MailboxCollection(string strLocalPath) {
			// No separator is added here, so relative paths keep their leading '\' unless the
			// caller's path ends with one.
			nLenLocalPath = strLocalPath.Length;
			strPath = strLocalPath;	
			FindMailboxes(strLocalPath,true);	
			if(bLoaded)
			{
				MbxArray.Sort();
			}
		}

		public bool Move(int nIndex, string strRelativeParent) {
			bool bRval = true;
			if(nIndex >= 0 && nIndex < MbxArray.Count){
				string strOldMbx;
				string strNewMbx;
				string strOldDir;
				string strNewDir;
				int nSlash;

				Mailbox cOld = (Mailbox) MbxArray[nIndex];
				// The directory that holds the .mbx, .uid and .xml files, taken from the mailbox's
				// full path.
				nSlash = cOld.FullPath.LastIndexOfAny(new char[] {'\\', '/'});
				if(nSlash >=0)
				{
					strOldDir = cOld.FullPath.Substring(0,nSlash);
				}
				else
				{
					strOldDir = "";
				}
				if(strRelativeParent.Length >=0)
					strNewDir = strPath + '\\' + strRelativeParent;
				else
					strNewDir = strPath;
				// Refuses targets that resolve outside the user's base folder, for example through
				// "..".
				if(!IsInsideBase(strNewDir))
				{
					return false;
				}
				// The three files move in order; a failure stops the rest and returns false,
				// leaving any files already moved in the new place.
				try{
					System.IO.Directory.CreateDirectory(strNewDir);
					//The Mailbox File
					strOldMbx = strOldDir + '\\' + cOld.Name + ".mbx";
					strNewMbx = strNewDir + '\\' + cOld.Name + ".mbx";
					System.IO.File.Move(strOldMbx,strNewMbx);
					//The UID File
					strOldMbx = strOldDir + '\\' + cOld.Name + ".uid";
					strNewMbx = strNewDir + '\\' + cOld.Name + ".uid";
					System.IO.File.Move(strOldMbx,strNewMbx);
					//The XML File
					strOldMbx = strOldDir + '\\' + cOld.Name + ".xml";
					strNewMbx = strNewDir + '\\' + cOld.Name + ".xml";
					System.IO.File.Move(strOldMbx,strNewMbx);
				}catch{
					bRval = false;
				}
				//The Directory File
				if(cOld.IsDirectory)
				{
					strOldDir = strOldDir + '\\' + cOld.Name;
					strNewDir = strNewDir + '\\' + cOld.Name;
					try{
						System.IO.Directory.Move(strOldDir,strNewDir);
					}catch{
						bRval = false;
					}
				}
			}
			// MbxArray is not updated; call Reload to see the new locations.
			return bRval;
		}
		public long TotalSize()
		{	
			long lTotal = 0;
			foreach(Mailbox cMbx in MbxArray)
			{
				lTotal = lTotal + cMbx.Size;
			}
			return lTotal;
		}

		//******************  AddNew  ********************************
		public bool AddNew(string strName)
		{
			bool bOK=false;
			bool bValid=true;
			string strPath;
			string strDir;
			string strFile;
			int nLastSlash;

			Mailbox cMbx = new Mailbox();
			nLastSlash = strName.LastIndexOf('\\');
			if(nLastSlash >=0)
			{
				strDir = strName.Substring(0,nLastSlash);
				// A name such as "work\projects" puts the mailbox "projects" in the folder "work".
				strPath = this.strPath + '\\' + strDir;
				strFile = strName.Substring(nLastSlash+1);
			}
			else
			{
				strDir = "";
				strPath = this.strPath;
				strFile = strName;
			}
			// Both the folder and the final file must resolve inside the base folder.
			bValid = IsInsideBase(strPath) && IsInsideBase(strPath + '\\' + strFile);
			if(bValid)
			{
				try{
					System.IO.Directory.CreateDirectory(strPath);
				}catch{
					bValid = false;
				}
			}
			if(bValid)
			{
				//Test to see if "Inbox" is part of the path, and if so, check if there
				//is already a directory at that level.  If there is, then we need
				//to create a mailbox there with the inbox's name.
				nLastSlash = strFile.LastIndexOf('.');
				// A trailing ".mbx" is stripped so that it is not doubled when the extension is
				// added back.
				if(nLastSlash >= 0
					&& String.Compare(strFile.Substring(nLastSlash+1),"mbx",true)==0)
				{
					strName = strFile.Substring(0,nLastSlash);
				}
				else
				{
					strName = strFile;
				}

				// The folder named "inbox" stands for main.mbx at the top level.
				if(String.Compare(strDir,"inbox",true)==0)
				{
					cMbx.FullPath = this.strPath + "\\main.mbx";
				}
				else
				{
					// The parent folder's own mailbox file sits next to the folder as
					// "<folder>.mbx".
					cMbx.FullPath = strPath + ".mbx";
				}
				// LinearSearch is used here because the Mailbox is only partly set up.
				nLastSlash = LinearSearch(MbxArray,cMbx);
				if(nLastSlash >= 0)
				{
					//It was already a mailbox.  We had just not made
					//this into a directory.  We should make sure it is since
					//we are assuming it is.
					Mailbox cMbxDir = (Mailbox) MbxArray[nLastSlash];
					cMbxDir.IsDirectory = true;
				}
				string strFullPath;
				strFullPath = strPath + '\\' + strName + ".mbx";

				// Create comes from mailbox.dll; only a return of 1 counts as success.
				if(Create(strFullPath) == 1) {
					bOK = true;
					//Add our new object to the Mailbox Collection
					Mailbox cMbx2 = new Mailbox(strFullPath,
						((strDir.Length>0)?strDir+"\\" : "") + strName + ".mbx");
					// Appended at the end, which breaks the sort order until the next Reload.
					if(MbxArray.BinarySearch(cMbx2) < 0)
					{
						MbxArray.Add(cMbx2);
					}
				}
			}
			return bOK;
		}

		public bool AddNew(string strRelativePath, string strName)
		{
			return AddNew(strRelativePath + '\\' + strName);
		}
		// *****************************************************
		public void Reload()
		{
			OldMbxArray.Clear();
			// The clone keeps the old objects so FindMailboxes can pull them back out by path.
			OldMbxArray = (ArrayList) MbxArray.Clone();
			MbxArray.Clear();
			FindMailboxes(strPath,true);
			if(bLoaded)
			{
				MbxArray.Sort();
			}
			// Whatever is left matched no path on disk and is dropped.
			OldMbxArray.Clear();
		}
		// *****************************************************

		public Mailbox this[int pos]
		{
			get{ //get functions can only have 1 parameter and it must be an index
				if(pos < 0 || pos > MbxArray.Count-1)
				{
					throw new IndexOutOfRangeException("Out of range - Mailbox Collection");
				}
				return (Mailbox) MbxArray[pos];
			}
			set{ //set function- can only have a value and an index.
				// Inserts at pos and does not replace; pos may equal Count to append.
				MbxArray.Insert(pos, value);
			}
		}

		public Mailbox this[string strName]
		{
			get{ //get functions can only have 1 parameter and it must be an index
				foreach(Mailbox cTmpMbx in MbxArray)
				{
					if(String.Compare(cTmpMbx.RelativePath,strName,true)==0)
					{
						return cTmpMbx;
					}
				}
				return null;
			}
			set{ //set function- can only have a value and an index.
				// Ignores the name and appends value.
				MbxArray.Add(value);
			}
		}

		public bool DeleteAt(string strName) {
			int nFileID = strName.LastIndexOf('.');
			
			if(nFileID>=0 && String.Compare(strName.Substring(nFileID+1),"mbx",true)==0)
			{
				strName = strName.Substring(0,nFileID);
			}
			// Matches RelativePath with ".mbx" forced; with no leading '\' added, this only
			// matches as stored.
			strName = strName + ".mbx";
			for(int i=0; i<MbxArray.Count; i++) {
				Mailbox cTmpMbx = (Mailbox) MbxArray[i];			
				if(String.Compare(cTmpMbx.RelativePath,strName,true)==0)
				{						
					return DeleteAt(i);
				}
			}
			return false;
		}

		public bool DeleteAt(int nIndex) {	
			bool bReturn=false;
			Mailbox cTmpMbx = (Mailbox) MbxArray[nIndex];
			bReturn = cTmpMbx.Delete();
			MbxArray.RemoveAt(nIndex);
			// The list is reloaded because the folder's contents can change on disk after a
			// delete.
			if(cTmpMbx.IsDirectory)
			{
				//If the Mailbox was a directory, one of its sub mailbox was
				//renamed to main.mbx so we need to reload the current array
				//so everything is up-to-date
				Reload();
			}
			return bReturn;									
		}

		public Mailbox GetByName(string strName) {
			int nFileID = strName.LastIndexOf('.');
			if(nFileID >=0
				&& String.Compare(strName.Substring(nFileID+1),"mbx",true) == 0)
			{
				strName = strName.Substring(0,nFileID);
			}
			// A leading separator is ignored on both sides, since relative paths are built with
			// one or without, as the constructor's base ends.
			strName = (strName + ".mbx").TrimStart('\\', '/');
			foreach(Mailbox cTmpMbx in MbxArray)
			{
				if(String.Compare(cTmpMbx.RelativePath.TrimStart('\\', '/'),strName,true) == 0)	
				{
					return cTmpMbx;
				}
			}
			return null;
		}

		public int GetIDByName(string strName) {
				// Unlike GetByName, any extension is stripped, not only ".mbx".
				int nFileID = strName.LastIndexOf('.');
				if(nFileID >= 0)
				{
					strName = strName.Substring(0,nFileID);
				}
				strName = (strName + ".mbx").TrimStart('\\', '/');
				int i = 0;
				foreach(Mailbox cTmpMbx in MbxArray)
				{
					if(String.Compare(cTmpMbx.RelativePath.TrimStart('\\', '/'),strName,true) == 0)
					{
						return i;
					}
					i++;
				}
				return -1;
		}

		private bool IsInsideBase(string strTarget)
		{
			try{
				// An empty base falls back to the root of the current drive. Both paths end in the
				// directory separator so "C:\a" does not count as inside "C:\ab".
				string strBase = Path.GetFullPath((strPath == null || strPath.Length == 0) ? "\\" : strPath).TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string strFull = Path.GetFullPath(strTarget).TrimEnd('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
			}catch{
				return false;
			}
		}

		private int LinearSearch(ArrayList cArray, Mailbox mbx)
		{
			for(int i=0; i<cArray.Count; i++)
			{
				// Compares through Mailbox.CompareTo; a null entry would throw.
				if((cArray[i] as Mailbox).CompareTo(mbx) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		private string RenameInboxMailbox(string strFile)
		{
			// The new name keeps the path as it is and drops the ".mbx", matched in any case.
			string strFileStem = strFile.Substring(0,strFile.ToLower().LastIndexOf(".mbx"));
			bool bFoundName = false;
			int i=1;
			while(bFoundName == false)
			{
				// Tries inbox1.mbx, inbox2.mbx and so on until a free name is found.
				string strNewFile = strFileStem + i.ToString() + ".mbx";
				if(File.Exists(strNewFile))
				{
					i++;
				}
				else
				{
					bFoundName = true;
					Mailbox cMbx = new Mailbox(strFile);
					if(cMbx!=null){
						cMbx.Rename(strNewFile);
					}
					return cMbx.FullPath;
				}
			}
			return "";
		}

		public void FindMailboxes(string strDir, bool bForceMain)
		{
			int nLast;
			DirectoryInfo myDirectory;
			FileInfo myFile;
			FileSystemInfo[] FileArray;
			FileSystemInfo[] ChildDirs;
			string strMbxPath;
			string strDisplayPath;
			string strPath;

			myDirectory = new DirectoryInfo(strDir);

			if(!myDirectory.Exists) 
				System.IO.Directory.CreateDirectory(strDir);

			ChildDirs = myDirectory.GetDirectories("*");
			Mailbox cFile = new Mailbox();
			// Only the top call forces main.mbx; recursive calls pass false.
			if(bForceMain && !File.Exists(strDir + "\\main.mbx"))
			{
				Create(strDir + "\\main.mbx");
			}
			foreach(FileSystemInfo fsiChild in ChildDirs) {  //Load each subdirectory
				DirectoryInfo MyDir = (DirectoryInfo) fsiChild;
				// Each sub-folder has a matching "<folder>.mbx" one level up that acts as its
				// parent mailbox.
				strMbxPath = MyDir.FullName + ".mbx";
				// An "inbox" folder belongs to main.mbx in the same directory, not to inbox.mbx.
				if(String.Compare(MyDir.Name,"inbox",true)==0)
				{
					nLast = strMbxPath.LastIndexOfAny(new char[] {'\\', '/'});
					if(nLast > 0)
					{
						strMbxPath = strMbxPath.Substring(0,nLast+1);
					}
					else
					{
						strMbxPath = "";
					}
					strMbxPath = strMbxPath + "main.mbx";
				}
				// Assumes strMbxPath starts with the base path; a shorter path throws.
				strDisplayPath = strMbxPath.Substring(this.nLenLocalPath).Replace(Path.DirectorySeparatorChar, '\\');
				cFile.FullPath = strMbxPath;
				nLast = LinearSearch(OldMbxArray,cFile);
				if(nLast>=0)
				{
					MbxArray.Add(OldMbxArray[nLast]);
					OldMbxArray.RemoveAt(nLast);
				}
				nLast = LinearSearch(MbxArray,cFile);
				if(nLast >= 0)
				{
					Mailbox cTmpMbx = (Mailbox) MbxArray[nLast];
					cTmpMbx.IsDirectory = true;
				}
				else
				{
					Mailbox cTmpMbx = new Mailbox(strMbxPath,strDisplayPath);
					cTmpMbx.IsDirectory = true;
					MbxArray.Add(cTmpMbx);
				}
				// Sub-folders are scanned depth-first, before this level's files, so parent
				// entries are added first.
				FindMailboxes(MyDir.FullName,false);
				// Set as soon as one entry is found; an empty tree leaves it false.
				bLoaded = true;
			}

			FileArray = myDirectory.GetFileSystemInfos("*.mbx");

			foreach(FileSystemInfo fsiFile in FileArray) {  //Load each *.mbx file
				myFile = (FileInfo) fsiFile;
				strPath = myFile.FullName;
				strDisplayPath = strPath.Substring(this.nLenLocalPath).Replace(Path.DirectorySeparatorChar, '\\');

				//Handle the Inbox as a special case here.
				if(String.Compare(strDisplayPath,"inbox.mbx",true)==0)
				{
					strPath = RenameInboxMailbox(myFile.FullName);
					strDisplayPath = strPath.Substring(this.nLenLocalPath).Replace(Path.DirectorySeparatorChar, '\\');
				}
				cFile.FullPath = strPath;
				nLast = LinearSearch(OldMbxArray,cFile);
				if(nLast>=0)
				{
					MbxArray.Add(OldMbxArray[nLast]);
					OldMbxArray.RemoveAt(nLast);
				}
				nLast = LinearSearch(MbxArray,cFile);
				// Skips files already added as the parent mailbox of a folder.
				if(nLast < 0)
				{
					Mailbox cTmpMbx = new Mailbox(strPath,strDisplayPath);
					MbxArray.Add(cTmpMbx);
				}

				bLoaded = true;
			}
		}

		public int Count { 
			get {
				return MbxArray.Count;
			}
		}

		public bool IsLoaded {
			get {
				return bLoaded;
			}
		}

		public System.Collections.IEnumerator GetEnumerator() {
			return(MbxArray.GetEnumerator());
		}
	}
}
