/*
 * Represents one message in a mailbox file through three native exports. LoadInfo fills a cached
 * MessageHelper record with size, date, flags, UIDL and index; LoadData then fetches the raw text
 * into a buffer sized from that record; SaveFlags writes the cached flags back. The flag
 * properties only edit the cached flag word with bit masks, so nothing reaches the mailbox until
 * SaveFlags is called. The mailbox path must be set before any load, because every native call
 * receives it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace IMailAPI_NET
{
	/// <summary>
	/// Summary description for MbxMessage.
	/// </summary>
	public class MbxMessage : MarshalByRefObject
	{
		// Message flags.
		public const uint IM_MSG_FLAG_NONE     = 0x00000000;
		/// <summary>
		/// Each flag is a single bit, so flags combine; e.g. READ | DELETED is 0x05.
		/// </summary>
		public const uint IM_MSG_FLAG_READ     = 0x00000001;
		public const uint IM_MSG_FLAG_ANSWERED = 0x00000002;
		public const uint IM_MSG_FLAG_DELETED  = 0x00000004;
		public const uint IM_MSG_FLAG_ATTACHED = 0x00000008;
		public const uint IM_MSG_FLAG_DRAFT    = 0x00000010;
		public const uint IM_MSG_FLAG_FLAGGED  = 0x00000020;
		/// <summary>
		/// POP_DELETED and PURGED have no dedicated property and are reached only through Flags.
		/// </summary>
		public const uint IM_MSG_FLAG_POP_DELETED  = 0x00000040;
		public const uint IM_MSG_FLAG_PURGED  = 0x00000080;
		public const uint IM_MSG_FLAG_FORWARDED  = 0x0000100;
		public const uint IM_MSG_FLAG_RECEIPT  = 0x00000200;
		public const uint IM_MSG_FLAG_REREAD  = 0x00000400;

		/// <summary>
		/// Filled by LoadData; each call replaces it with a new buffer, even when the fetch fails.
		/// </summary>
		public StringBuilder strMessage;

		private string strMBXPath;
		private bool bByUIDL;
		private uint ID;
		private bool bInfoLoaded;
		private bool bMessageLoaded;

		//Message Helper
		private MessageHelper sMsgHelper = new MessageHelper();

		//DLL Functions
		[DllImport("mailbox.dll")]
		private static extern int SetMessageFlags(string strMbx, uint uiUIDL, uint ulFlags);
		[DllImport("mailbox.dll")]
		private static extern int GetMessageInfo(string strFullPath, uint ID, ref MessageHelper MsgHelp, bool bByUIDL);
		[DllImport("mailbox.dll")]
		private static extern int GetMessageData(string strMbx, uint uiUIDL, StringBuilder Buffer, int nLen, bool bByUIDL);

		public MbxMessage()
		{
			// Doesn't do much...
		}
		public MbxMessage(string strPath)
		{
			strMBXPath = strPath;
		}
		public MbxMessage(string strPath, uint ID, bool bLoadByUIDL)
		{
			strMBXPath = strPath;
			this.LoadInfo(ID, bLoadByUIDL);
		}
		//Load Functions...
		public bool LoadByUIDL(uint UIDL)
		{
			return this.LoadInfo(UIDL, true);
		}
		public bool LoadByIndex(uint ID)
		{
			return this.LoadInfo(ID, false);
		}
		public bool LoadInfo(uint ID, bool bByUIDL)
		{
			// The ID and lookup mode are recorded before the native call, whether or not it
			// succeeds.
			this.bByUIDL = bByUIDL;
			this.ID = ID;

			// A return above zero counts as success; on zero or less, a loaded state left by an
			// earlier success stays as it was.
			int nRetVal = GetMessageInfo(strMBXPath, ID, ref sMsgHelper, bByUIDL);
			if (nRetVal > 0)
			{
				bInfoLoaded = true;
				return true;
			}
			else
			{
				return false;
			}
		}
		// load the message text if we've already retrieved the message info...
		public bool LoadData()
		{
			if(this.bInfoLoaded == false)
			{
				return false;
			}
			// Capacity is the recorded size plus 10; e.g. a 2048-byte message gets a
			// 2058-character buffer, and the same figure is passed as the length limit.
			strMessage = new StringBuilder((int) (sMsgHelper.ulSize + 10));
			
			// The text is always fetched by the cached UIDL, whichever way LoadInfo located the
			// message.
			int nRetVal = GetMessageData(strMBXPath, sMsgHelper.ulUIDL, strMessage, (int) (sMsgHelper.ulSize + 10), true);
			if (nRetVal > 0)
				this.bMessageLoaded = true;
			else
				this.bMessageLoaded = false;
			return this.bMessageLoaded;
		}

		//Save Function...
		public bool SaveFlags()
		{
			// Writes only the cached flag word for the cached UIDL, so assigning UIDL beforehand
			// changes which message is updated.
			int nRetVal = SetMessageFlags(strMBXPath, sMsgHelper.ulUIDL, sMsgHelper.ulFlags);
			if (nRetVal > 0)
				return true;
			else
				return false;
		}

		public string MBXPath
		{
			get
			{
				return(strMBXPath);
			}
			set
			{
				strMBXPath = value;
			}
		}
		public bool MessageLoaded
		{
			get
			{
				return(this.bMessageLoaded);
			}
		}

		/// <summary>
		/// Changing Size also changes the buffer that the next LoadData allocates.
		/// </summary>
		public uint Size
		{
			get
			{
				return(sMsgHelper.ulSize);
			
			}
			set
			{
				sMsgHelper.ulSize = value;
			}
		}
		public uint Date
		{
			get
			{
				return(sMsgHelper.ulDate);
			
			}
			set
			{
				sMsgHelper.ulDate = value;
			}
		}
		public uint Flags
		{
			get
			{
				return(sMsgHelper.ulFlags);
			
			}
			set
			{
				sMsgHelper.ulFlags = value;
			}
		}
		public uint UIDL
		{
			get
			{
				return(sMsgHelper.ulUIDL);
			
			}
			set
			{
				sMsgHelper.ulUIDL = value;
			}
		}
		public uint Index
		{
			get
			{
				return(sMsgHelper.ulIndex);
				
			}
			set
			{
				sMsgHelper.ulIndex = value;
			}
		}
		/// <summary>
		/// Any assignment clears every flag; the assigned value itself is not consulted.
		/// </summary>
		public bool NOFLAGS
		{
			get
			{
				return(sMsgHelper.ulFlags == IM_MSG_FLAG_NONE);
			}
			set
			{
				sMsgHelper.ulFlags = IM_MSG_FLAG_NONE;
			}
		}
		public bool FlagRead
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_READ) == IM_MSG_FLAG_READ);
			}
			set
			{
				// Example: with flags 0x05, assigning false computes 0x05 & ~0x01 = 0x04, which
				// leaves DELETED set.
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_READ;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_READ;
			}
		}
		public bool FlagAnswered
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_ANSWERED) == IM_MSG_FLAG_ANSWERED);
			}
			set
			{
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_ANSWERED;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_ANSWERED;
			}
		}
		public bool FlagDeleted
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_DELETED) == IM_MSG_FLAG_DELETED);
			}
			set
			{
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_DELETED;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_DELETED;
			}
		}
		public bool FlagAttached
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_ATTACHED) == IM_MSG_FLAG_ATTACHED);
			}
			set
			{
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_ATTACHED;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_ATTACHED;
			}
		}
		public bool FlagDraft
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_DRAFT) == IM_MSG_FLAG_DRAFT);
			}
			set
			{
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_DRAFT;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_DRAFT;
			}
		}
		public bool FlagFlagged
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_FLAGGED) == IM_MSG_FLAG_FLAGGED);
			}
			set
			{
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_FLAGGED;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_FLAGGED;
			}
		}

		public bool FlagForwarded
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_FORWARDED) == IM_MSG_FLAG_FORWARDED);
			}
			set
			{
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_FORWARDED;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_FORWARDED;
			}
		}

		public bool FlagReceipt
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_RECEIPT) == IM_MSG_FLAG_RECEIPT);
			}
			set
			{
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_RECEIPT;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_RECEIPT;
			}
		}

		public bool FlagReread
		{
			get
			{
				return ((sMsgHelper.ulFlags & IM_MSG_FLAG_REREAD) == IM_MSG_FLAG_REREAD);
			}
			set
			{
				if (value == true)
					sMsgHelper.ulFlags |= IM_MSG_FLAG_REREAD;
				else
					sMsgHelper.ulFlags &= ~IM_MSG_FLAG_REREAD;
			}
		}
	}
}
