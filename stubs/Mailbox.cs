// Stand-in for mailbox.dll, the server's mailbox store, in a file format of its own:
//   <name>.mbx  the message texts, one after another
//   <name>.uid  a first line "validity lastUIDL lastAccess lastRead flags", then one line a
//               message "uidl flags date size" (date in seconds since 1970, UTC)
//   <name>.xml  made with the mailbox, so that the three files go together
// A folder <name> beside <name>.mbx holds its sub-mailboxes. Messages are numbered from 1 in
// their order; a message that no flag has touched yet counts as RECENT for a search.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using IMailAPI_NET;

namespace NativeStubs
{
    public static class Mailbox
    {
        class Message
        {
            public uint Uidl, Flags, Date;
            public byte[] Text;
        }

        class Store
        {
            public string Root;
            public uint Validity, LastUidl, LastAccess, LastRead, Flags;
            public List<Message> Messages = new List<Message>();

            /// <summary>The mailbox at a path as the library passes it, or null when there is none.</summary>
            public static Store Open(string path)
            {
                string root = RootOf(path);
                if (root == null || !File.Exists(root + ".mbx") || !File.Exists(root + ".uid"))
                    return null;
                Store store = new Store { Root = root };
                string[] lines = File.ReadAllLines(root + ".uid");
                byte[] data = File.ReadAllBytes(root + ".mbx");
                uint[] head = Numbers(lines[0]);
                store.Validity = head[0]; store.LastUidl = head[1]; store.LastAccess = head[2]; store.LastRead = head[3]; store.Flags = head[4];
                int offset = 0;
                for (int i = 1; i < lines.Length; i++)
                {
                    uint[] f = Numbers(lines[i]);
                    if (f.Length < 4)
                        continue;
                    byte[] text = new byte[f[3]];
                    Array.Copy(data, offset, text, 0, text.Length);
                    offset += text.Length;
                    store.Messages.Add(new Message { Uidl = f[0], Flags = f[1], Date = f[2], Text = text });
                }
                return store;
            }

            /// <summary>Writes both files; the .mbx's write time always moves on, since Mailbox reloads on it.</summary>
            public void Save()
            {
                DateTime before = File.Exists(Root + ".mbx") ? File.GetLastWriteTimeUtc(Root + ".mbx") : DateTime.MinValue;
                LastAccess = Now();
                StringBuilder index = new StringBuilder();
                index.AppendFormat("{0} {1} {2} {3} {4}\n", Validity, LastUidl, LastAccess, LastRead, Flags);
                using (FileStream mbx = File.Create(Root + ".mbx"))
                    foreach (Message m in Messages)
                    {
                        mbx.Write(m.Text, 0, m.Text.Length);
                        index.AppendFormat("{0} {1} {2} {3}\n", m.Uidl, m.Flags, m.Date, m.Text.Length);
                    }
                File.WriteAllText(Root + ".uid", index.ToString());
                if (File.GetLastWriteTimeUtc(Root + ".mbx") <= before)
                    File.SetLastWriteTimeUtc(Root + ".mbx", before.AddSeconds(1));
            }

            public Message Find(uint id, bool byUidl)
            {
                if (!byUidl)
                    return id >= 1 && id <= Messages.Count ? Messages[(int)id - 1] : null;
                return Messages.Find(m => m.Uidl == id);
            }

            /// <summary>The messages a list such as "3|7|" names; ids as the C# writes them, int32 each.</summary>
            public List<Message> FindAll(IntPtr list, bool byUidl)
            {
                List<Message> found = new List<Message>();
                foreach (string part in (Native.Str(list) ?? "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int id;
                    Message m = int.TryParse(part.Trim(), out id) ? Find(unchecked((uint)id), byUidl) : null;
                    if (m != null && !found.Contains(m))
                        found.Add(m);
                }
                return found;
            }

            public uint Add(Message m)
            {
                Messages.Add(new Message { Uidl = ++LastUidl, Flags = m.Flags, Date = m.Date, Text = m.Text });
                return LastUidl;
            }
        }

        public static int Create(IntPtr path)
        {
            string root = RootOf(Native.Str(path));
            if (root == null || File.Exists(root + ".mbx"))
                return 0;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(root + ".mbx")));
            new Store { Root = root, Validity = Now() }.Save();
            File.WriteAllText(root + ".xml", "<mailbox />\n");
            return 1;
        }

        public static int GetMailboxInfo(IntPtr path, IntPtr helper)
        {
            Store store = Store.Open(Native.Str(path));
            if (store == null)
                return 0;
            MailboxHelper info = new MailboxHelper();
            info.ulMessageCount = (uint)store.Messages.Count;
            for (int i = 0; i < store.Messages.Count; i++)
            {
                Message m = store.Messages[i];
                info.ulSize += (uint)m.Text.Length;
                if (m.Date != 0)
                    info.ulDateCount++;
                if ((m.Flags & MbxMessage.IM_MSG_FLAG_READ) == 0)
                {
                    info.ulUnreadCount++;
                    if (info.ulFirstUnread == 0)
                        info.ulFirstUnread = (uint)i + 1;
                }
            }
            info.ulLastUIDL = store.LastUidl;
            info.ulValidity = store.Validity;
            info.ulLastAccess = store.LastAccess;
            info.ulLastRead = store.LastRead;
            info.ulFlags = store.Flags;
            Marshal.StructureToPtr(info, helper, false);
            return 1;
        }

        public static uint AddMbxMessage(IntPtr mbx, IntPtr msgFile)
        {
            Store store = Store.Open(Native.Str(mbx));
            string file = Native.LocalPath(Native.Str(msgFile));
            if (store == null || file == null || !File.Exists(file))
                return 0;
            uint uidl = store.Add(new Message { Date = Now(), Text = File.ReadAllBytes(file) });
            store.Save();
            return uidl;
        }

        public static int GetMessageInfo(IntPtr mbx, uint id, IntPtr helper, int byUidl)
        {
            Store store = Store.Open(Native.Str(mbx));
            Message m = store == null ? null : store.Find(id, byUidl != 0);
            if (m == null)
                return 0;
            MessageHelper info = new MessageHelper();
            info.ulSize = (uint)m.Text.Length;
            info.ulDate = m.Date;
            info.ulFlags = m.Flags;
            info.ulUIDL = m.Uidl;
            info.ulIndex = (uint)store.Messages.IndexOf(m) + 1;
            Marshal.StructureToPtr(info, helper, false);
            return 1;
        }

        public static int GetMessageData(IntPtr mbx, uint uidl, IntPtr buffer, int len, int byUidl)
        {
            Store store = Store.Open(Native.Str(mbx));
            Message m = store == null ? null : store.Find(uidl, byUidl != 0);
            if (m == null || len <= 0)
                return 0;
            int n = Math.Min(m.Text.Length, len - 1);
            Marshal.Copy(m.Text, 0, buffer, n);
            Marshal.WriteByte(buffer, n, 0);
            store.LastRead = Now();
            store.Save();
            return n + 1;
        }

        public static int SetMessageFlags(IntPtr mbx, uint uidl, uint flags)
        {
            Store store = Store.Open(Native.Str(mbx));
            Message m = store == null ? null : store.Find(uidl, true);
            if (m == null)
                return 0;
            m.Flags = flags;
            store.Save();
            return 1;
        }

        public static int MbxDeleteMessages(IntPtr mbx, IntPtr list, int byUidl)
        {
            Store store = Store.Open(Native.Str(mbx));
            if (store == null)
                return 0;
            List<Message> gone = store.FindAll(list, byUidl != 0);
            store.Messages.RemoveAll(gone.Contains);
            store.Save();
            return gone.Count;
        }

        public static int DeleteAllMsgs(IntPtr mbx)
        {
            Store store = Store.Open(Native.Str(mbx));
            if (store == null)
                return 0;
            store.Messages.Clear();
            store.Save();
            return 1;
        }

        public static int MbxMoveMessages(IntPtr from, IntPtr to, IntPtr list, int byUidl, int delete)
        {
            Store source = Store.Open(Native.Str(from)), target = Store.Open(Native.Str(to));
            return source == null || target == null ? 0 : Move(source, target, source.FindAll(list, byUidl != 0), delete != 0);
        }

        public static int MoveAllMbxMessages(IntPtr from, IntPtr to, int delete)
        {
            Store source = Store.Open(Native.Str(from)), target = Store.Open(Native.Str(to));
            if (source == null || target == null)
                return 0;
            Move(source, target, new List<Message>(source.Messages), delete != 0);
            return 1;
        }

        public static int MbxRename(IntPtr oldPath, IntPtr newPath)
        {
            string from = RootOf(Native.Str(oldPath)), to = RootOf(Native.Str(newPath));
            if (from == null || to == null || !File.Exists(from + ".mbx") || File.Exists(to + ".mbx"))
                return 0;
            foreach (string ext in new string[] { ".mbx", ".uid", ".xml" })
                if (File.Exists(from + ext))
                    File.Move(from + ext, to + ext);
            return 1;
        }

        /// <summary>
        /// Evaluates the search string MbxSearch builds: all its keys must hold at once. The
        /// matching UIDLs go to the results file, one a line.
        /// </summary>
        public static uint SearchStart(IntPtr helper)
        {
            SearchHelper search = (SearchHelper)Marshal.PtrToStructure(helper, typeof(SearchHelper));
            Store store = Store.Open(search.strMailbox);
            List<string[]> terms = Parse(search.strSearchPattern ?? "");
            List<string> found = new List<string>();
            if (store != null)
                for (int i = Math.Max(search.nStartIndex, 1) - 1; i < store.Messages.Count; i++)
                {
                    if (search.nMaxResponses > 0 && found.Count >= search.nMaxResponses)
                        break;
                    if (terms.TrueForAll(t => Matches(store.Messages[i], t)))
                        found.Add(store.Messages[i].Uidl.ToString());
                }
            File.WriteAllLines(Native.LocalPath(search.strResultsPath), found.ToArray());
            return (uint)found.Count;
        }

        #region Search

        static readonly Dictionary<string, int> Arguments = new Dictionary<string, int>
        {
            { "BCC", 1 }, { "BEFORE", 1 }, { "BODY", 1 }, { "CC", 1 }, { "FROM", 1 }, { "HEADER", 2 },
            { "LARGER", 1 }, { "ON", 1 }, { "SENTBEFORE", 1 }, { "SENTON", 1 }, { "SENTSINCE", 1 }, { "SINCE", 1 },
            { "SMALLER", 1 }, { "SUBJECT", 1 }, { "TEXT", 1 }, { "TO", 1 },
        };

        /// <summary>Each term: the key, then its quoted arguments as written.</summary>
        static List<string[]> Parse(string pattern)
        {
            List<string[]> terms = new List<string[]>();
            int i = 0;
            while (true)
            {
                while (i < pattern.Length && char.IsWhiteSpace(pattern[i]))
                    i++;
                if (i >= pattern.Length)
                    return terms;
                int start = i;
                while (i < pattern.Length && !char.IsWhiteSpace(pattern[i]))
                    i++;
                List<string> term = new List<string> { pattern.Substring(start, i - start).ToUpperInvariant() };
                int count;
                Arguments.TryGetValue(term[0], out count);
                for (int a = 0; a < count; a++)
                {
                    int open = pattern.IndexOf('"', i), close = open < 0 ? -1 : pattern.IndexOf('"', open + 1);
                    if (close < 0)
                        throw new ArgumentException("search argument missing for " + term[0]);
                    term.Add(pattern.Substring(open + 1, close - open - 1));
                    i = close + 1;
                }
                terms.Add(term.ToArray());
            }
        }

        static bool Matches(Message m, string[] term)
        {
            string text = Encoding.UTF8.GetString(m.Text);
            int split = text.IndexOf("\r\n\r\n") >= 0 ? text.IndexOf("\r\n\r\n") : text.IndexOf("\n\n");
            string head = split >= 0 ? text.Substring(0, split) : text, body = split >= 0 ? text.Substring(split).TrimStart() : "";
            bool recent = m.Flags == 0;
            switch (term[0])
            {
                case "ANSWERED": return Has(m, MbxMessage.IM_MSG_FLAG_ANSWERED);
                case "UNANSWERED": return !Has(m, MbxMessage.IM_MSG_FLAG_ANSWERED);
                case "DELETED": return Has(m, MbxMessage.IM_MSG_FLAG_DELETED);
                case "UNDELETED": return !Has(m, MbxMessage.IM_MSG_FLAG_DELETED);
                case "DRAFT": return Has(m, MbxMessage.IM_MSG_FLAG_DRAFT);
                case "UNDRAFT": return !Has(m, MbxMessage.IM_MSG_FLAG_DRAFT);
                case "FLAGGED": return Has(m, MbxMessage.IM_MSG_FLAG_FLAGGED);
                case "UNFLAGGED": return !Has(m, MbxMessage.IM_MSG_FLAG_FLAGGED);
                case "SEEN": return Has(m, MbxMessage.IM_MSG_FLAG_READ);
                case "UNSEEN": return !Has(m, MbxMessage.IM_MSG_FLAG_READ);
                case "RECENT": return recent;
                case "OLD": return !recent;
                case "NEW": return recent && !Has(m, MbxMessage.IM_MSG_FLAG_READ);
                case "ALL": return true;
                case "BCC": case "CC": case "FROM": case "TO": case "SUBJECT":
                    return Contains(Header(head, term[0]), term[1]);
                case "HEADER": return Contains(Header(head, term[1]), term[2]);
                case "BODY": return Contains(body, term[1]);
                case "TEXT": return Contains(text, term[1]);
                case "LARGER": return m.Text.Length > long.Parse(term[1]);
                case "SMALLER": return m.Text.Length < long.Parse(term[1]);
                case "BEFORE": return Day(m.Date) < Date(term[1]);
                case "ON": return Day(m.Date) == Date(term[1]);
                case "SINCE": return Day(m.Date) >= Date(term[1]);
                case "SENTBEFORE": return SentDay(head) < Date(term[1]);
                case "SENTON": return SentDay(head) == Date(term[1]);
                case "SENTSINCE": return SentDay(head) >= Date(term[1]);
                default: throw new ArgumentException("unknown search key " + term[0]);
            }
        }

        static bool Has(Message m, uint flag)
        {
            return (m.Flags & flag) == flag;
        }

        static bool Contains(string where, string what)
        {
            return where != null && where.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The value of a header, its folded lines joined; null when missing.</summary>
        static string Header(string head, string name)
        {
            string value = null;
            foreach (string line in head.Replace("\r\n", "\n").Split('\n'))
            {
                if (value != null && line.Length > 0 && char.IsWhiteSpace(line[0]))
                    value += " " + line.Trim();
                else if (value != null)
                    return value;
                else if (line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                    value = line.Substring(name.Length + 1).Trim();
            }
            return value;
        }

        static DateTime Date(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture).Date;
        }

        static DateTime Day(uint seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.Date;
        }

        /// <summary>The day of the Date header, or the earliest day when it is missing or unreadable.</summary>
        static DateTime SentDay(string head)
        {
            string value = Header(head, "Date");
            DateTimeOffset sent;
            if (value != null && value.IndexOf('(') > 0)
                value = value.Substring(0, value.IndexOf('(')).Trim();
            return value != null && DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out sent) ? sent.Date : DateTime.MinValue;
        }

        #endregion

        static int Move(Store source, Store target, List<Message> messages, bool delete)
        {
            foreach (Message m in messages)
                target.Add(m);
            target.Save();
            if (delete)
            {
                source.Messages.RemoveAll(messages.Contains);
                source.Save();
            }
            return messages.Count;
        }

        /// <summary>
        /// A mailbox's path, as the library passes it, less ".mbx"; null for a path that names no
        /// .mbx file. A path that is not rooted lies under the global topdir.
        /// </summary>
        static string RootOf(string path)
        {
            string mbx = Native.LocalPath(path);
            if (mbx == null || !mbx.EndsWith(".mbx", StringComparison.OrdinalIgnoreCase))
                return null;
            if (!Path.IsPathRooted(mbx))
                mbx = Path.Combine(Native.LocalPath(IMailSystem.TopDir ?? ""), mbx);
            return mbx.Substring(0, mbx.Length - 4);
        }

        static uint Now()
        {
            return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        static uint[] Numbers(string line)
        {
            return Array.ConvertAll(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), uint.Parse);
        }
    }
}
