// Stand-in for IMailsec.dll, the server's own user and host database. Hosts, users, aliases and
// lists are kept in the registry the library itself uses:
//   Software\Priveren\IMail\Domains\<host>          a host: its IMAILHOSTINFO fields, "TopDir" among them
//   Software\Priveren\IMail\Domains\<ip>            its IP key: "Official" = the host
//   Software\Priveren\IMail\Domains\<host>\Users\<id>  a user: its IMAILUSERENTRY fields
// Each field is stored under its name less the type prefix (szTopDir as "TopDir").
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using IMailAPI_NET;
using Microsoft.Win32;

namespace NativeStubs
{
    public static class IMailsec
    {
        const string Root = @"Software\Priveren\IMail";
        const string Domains = Root + @"\Domains\";
        const string Aliases = @"\Users\_aliases";

        static readonly Dictionary<int, string[]> walks = new Dictionary<int, string[]>();
        static readonly Dictionary<int, int> walkPos = new Dictionary<int, int>();
        static int nextWalk;

        #region Hosts

        public static int GetIMailHostEntry(IntPtr hostInfo, IntPtr hostName)
        {
            string name = Native.Str(hostName);
            if (string.IsNullOrEmpty(name))
                name = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Root + @"\Global", "defhost", "") as string;
            using (RegistryKey key = HostKey(name, false))
            {
                if (key == null)
                    return 0;
                IMAILHOSTINFO info = new IMAILHOSTINFO();
                info = (IMAILHOSTINFO)ReadFields(key, info);
                info.szHostName = HostName(key);
                Marshal.StructureToPtr(info, hostInfo, false);
                return 1;
            }
        }

        public static int SetIMailHostEntry(IntPtr hostInfo)
        {
            IMAILHOSTINFO info = (IMAILHOSTINFO)Marshal.PtrToStructure(hostInfo, typeof(IMAILHOSTINFO));
            if (string.IsNullOrEmpty(info.szHostName))
                return 0;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Domains + info.szHostName))
                WriteFields(key, info);
            if (!string.IsNullOrEmpty(info.szIPAddr))
                using (RegistryKey ip = Registry.LocalMachine.CreateSubKey(Domains + info.szIPAddr))
                    ip.SetValue("Official", info.szHostName);
            return 1;
        }

        public static int DeleteIMailHostEntry(IntPtr hostInfo)
        {
            IMAILHOSTINFO info = (IMAILHOSTINFO)Marshal.PtrToStructure(hostInfo, typeof(IMAILHOSTINFO));
            using (RegistryKey key = HostKey(info.szHostName, false))
                if (key == null)
                    return 0;
            Registry.LocalMachine.DeleteSubKeyTree(Domains + info.szHostName);
            if (!string.IsNullOrEmpty(info.szIPAddr) &&
                string.Compare(Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Domains + info.szIPAddr, "Official", "") as string, info.szHostName, true) == 0)
                Registry.LocalMachine.DeleteSubKeyTree(Domains + info.szIPAddr);
            return 1;
        }

        public static int ReturnStrDomainNamesDelim(IntPtr buffer, IntPtr bufLen, byte delimiter)
        {
            StringBuilder names = new StringBuilder();
            string[] hosts = HostNames();
            foreach (string host in hosts)
                names.Append(host).Append((char)delimiter);
            Marshal.WriteInt32(bufLen, Native.Put(buffer, names.ToString(), Marshal.ReadInt32(bufLen)));
            return hosts.Length;
        }

        public static int ReturnLbxDomainNames(IntPtr hWnd, int flag)
        {
            return HostNames().Length;
        }

        public static int LocateAliasedHost(IntPtr hostBuffer, IntPtr hostName)
        {
            string name = Native.Str(hostName);
            foreach (string host in HostNames())
            {
                string aliases = Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Domains + host, "Aliases", "") as string ?? "";
                foreach (string alias in aliases.Split(new char[] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (string.Compare(alias, name, true) == 0)
                    {
                        Native.Put(hostBuffer, host, 256);
                        return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>There is no directory server here: always a failure.</summary>
        public static int TestActiveDirectory(IntPtr context, IntPtr count, IntPtr nameSpec)
        {
            return -1;
        }

        #endregion

        #region Users

        public static int GetIMailUserEntry(IntPtr userInfo, IntPtr hostInfo, IntPtr user)
        {
            return LoadUser(userInfo, HostOf(hostInfo), Native.Str(user)) ? 1 : 0;
        }

        public static int SetIMailUserEntry(IntPtr userInfo, IntPtr hostInfo)
        {
            IMAILHOSTINFO host = (IMAILHOSTINFO)Marshal.PtrToStructure(hostInfo, typeof(IMAILHOSTINFO));
            IMAILUSERENTRY entry = (IMAILUSERENTRY)Marshal.PtrToStructure(userInfo, typeof(IMAILUSERENTRY));
            using (RegistryKey hostKey = HostKey(host.szHostName, false))
                if (hostKey == null || string.IsNullOrEmpty(entry.szUserID))
                    return 0;
            if (string.IsNullOrEmpty(entry.szUserDir))
                entry.szUserDir = host.szTopDir.TrimEnd('\\', '/') + @"\Users\" + entry.szUserID;
            Directory.CreateDirectory(Native.LocalPath(entry.szUserDir));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Domains + host.szHostName + @"\Users\" + entry.szUserID))
                WriteFields(key, entry);
            Marshal.StructureToPtr(entry, userInfo, false);
            return 1;
        }

        public static int DeleteIMailUserEntry(IntPtr userInfo, IntPtr hostInfo)
        {
            IMAILUSERENTRY entry = (IMAILUSERENTRY)Marshal.PtrToStructure(userInfo, typeof(IMAILUSERENTRY));
            string host = HostOf(hostInfo);
            using (RegistryKey key = UserKey(host, entry.szUserID, false))
                if (key == null)
                    return 0;
            Registry.LocalMachine.DeleteSubKeyTree(Domains + host + @"\Users\" + entry.szUserID);
            return 1;
        }

        public static int IMailUserExists(IntPtr hostName, IntPtr userName)
        {
            using (RegistryKey key = UserKey(Native.Str(hostName), Native.Str(userName), false))
                return key != null ? 1 : 0;
        }

        /// <summary>Stores the entry, its web and calendar options among its fields, for a user that exists.</summary>
        public static int SetWebMsgOptions(IntPtr userInfo, IntPtr hostInfo)
        {
            IMAILUSERENTRY entry = (IMAILUSERENTRY)Marshal.PtrToStructure(userInfo, typeof(IMAILUSERENTRY));
            using (RegistryKey key = UserKey(HostOf(hostInfo), entry.szUserID, true))
            {
                if (key == null)
                    return 0;
                WriteFields(key, entry);
                return 1;
            }
        }

        /// <summary>0 for an unknown user or a wrong password; else the user's flags within the mask, plus 0x40000000.</summary>
        public static uint AuthorizedUser(IntPtr hostInfo, IntPtr userID, IntPtr password, uint flagMask, IntPtr unused1, IntPtr unused2, IntPtr unused3)
        {
            using (RegistryKey key = UserKey(HostOf(hostInfo), Native.Str(userID), false))
            {
                if (key == null || (key.GetValue("Password") as string) != Native.Str(password))
                    return 0;
                return (unchecked((uint)Convert.ToInt32(key.GetValue("Flags", 0))) & flagMask) | 0x40000000;
            }
        }

        /// <summary>Stamps the entry with the time now, in seconds since 1970 (UTC).</summary>
        public static void SetLastLogin(IntPtr userInfo)
        {
            IMAILUSERENTRY entry = (IMAILUSERENTRY)Marshal.PtrToStructure(userInfo, typeof(IMAILUSERENTRY));
            entry.dwLastLogin = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Marshal.StructureToPtr(entry, userInfo, false);
        }

        /// <summary>A walk over a host's users: the handle indexes this process's table, -1 when none is left.</summary>
        public static int GetFirstIMailUserEntry(IntPtr userInfo, IntPtr hostInfo, IntPtr userData, IntPtr nameSpec)
        {
            string host = HostOf(hostInfo);
            List<string> users = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Domains + host + @"\Users"))
                if (key != null)
                    foreach (string name in key.GetSubKeyNames())
                        if (string.Compare(name, "_aliases", true) != 0)
                            users.Add(name);
            users.Sort(StringComparer.OrdinalIgnoreCase);
            if (users.Count == 0 || !LoadUser(userInfo, host, users[0]))
                return -1;
            lock (walks)
            {
                int handle = nextWalk++;
                walks[handle] = users.ToArray();
                walkPos[handle] = 0;
                return handle;
            }
        }

        public static int GetNextIMailUserEntry(IntPtr userInfo, IntPtr hostInfo, int handle, IntPtr userData, IntPtr nameSpec)
        {
            lock (walks)
            {
                if (!walks.ContainsKey(handle))
                    return -1;
                string[] users = walks[handle];
                while (++walkPos[handle] < users.Length)
                    if (LoadUser(userInfo, HostOf(hostInfo), users[walkPos[handle]]))
                        return handle;
                walks.Remove(handle);
                walkPos.Remove(handle);
                return -1;
            }
        }

        #endregion

        #region Aliases, lists and the registry backup

        public static int IMailAliasExists(IntPtr hostName, IntPtr alias)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Domains + Native.Str(hostName) + Aliases))
                if (key != null)
                    foreach (string name in key.GetValueNames())
                        if (string.Compare(name, Native.Str(alias), true) == 0)
                            return 1;
            return 0;
        }

        public static int IMailListExists(IntPtr hostName, IntPtr list)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Domains + Native.Str(hostName) + @"\_lists\" + Native.Str(list)))
                return key != null ? 1 : 0;
        }

        /// <summary>Writes the whole Software\Priveren\IMail tree to an XML file of this stand-in's own.</summary>
        public static int SaveIMailRegKeys(IntPtr fileName)
        {
            XmlDocument doc = new XmlDocument();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Root))
            {
                if (key == null)
                    return 0;
                doc.AppendChild(SaveKey(doc, key));
            }
            doc.Save(Native.LocalPath(Native.Str(fileName)));
            return 1;
        }

        /// <summary>Puts the tree back as the file holds it, in place of what is there now.</summary>
        public static int RestoreIMailRegKeys(IntPtr fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Native.LocalPath(Native.Str(fileName)));
            Registry.LocalMachine.DeleteSubKeyTree(Root, false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root))
                RestoreKey(doc.DocumentElement, key);
            return 1;
        }

        static XmlElement SaveKey(XmlDocument doc, RegistryKey key)
        {
            XmlElement element = doc.CreateElement("key");
            element.SetAttribute("name", LastPart(key.Name));
            foreach (string name in key.GetValueNames())
            {
                XmlElement value = doc.CreateElement("value");
                RegistryValueKind kind = key.GetValueKind(name);
                object data = key.GetValue(name);
                value.SetAttribute("name", name);
                value.SetAttribute("kind", kind.ToString());
                if (data is string[])
                    foreach (string s in (string[])data)
                        value.AppendChild(doc.CreateElement("s")).InnerText = s;
                else if (data is byte[])
                    value.InnerText = Convert.ToBase64String((byte[])data);
                else
                    value.InnerText = Convert.ToString(data);
                element.AppendChild(value);
            }
            foreach (string name in key.GetSubKeyNames())
                using (RegistryKey sub = key.OpenSubKey(name))
                    element.AppendChild(SaveKey(doc, sub));
            return element;
        }

        static void RestoreKey(XmlElement element, RegistryKey key)
        {
            foreach (XmlElement child in element.ChildNodes)
            {
                string name = child.GetAttribute("name");
                if (child.Name == "key")
                {
                    using (RegistryKey sub = key.CreateSubKey(name))
                        RestoreKey(child, sub);
                    continue;
                }
                RegistryValueKind kind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), child.GetAttribute("kind"));
                switch (kind)
                {
                    case RegistryValueKind.MultiString:
                        List<string> parts = new List<string>();
                        foreach (XmlElement s in child.ChildNodes)
                            parts.Add(s.InnerText);
                        key.SetValue(name, parts.ToArray(), kind);
                        break;
                    case RegistryValueKind.Binary:
                        key.SetValue(name, Convert.FromBase64String(child.InnerText), kind);
                        break;
                    case RegistryValueKind.DWord:
                        key.SetValue(name, int.Parse(child.InnerText), kind);
                        break;
                    case RegistryValueKind.QWord:
                        key.SetValue(name, long.Parse(child.InnerText), kind);
                        break;
                    default:
                        key.SetValue(name, child.InnerText, kind);
                        break;
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>The names of the host keys (those with a TopDir), not of the IP keys.</summary>
        static string[] HostNames()
        {
            List<string> hosts = new List<string>();
            using (RegistryKey domains = Registry.LocalMachine.OpenSubKey(Domains))
                if (domains != null)
                    foreach (string name in domains.GetSubKeyNames())
                        using (RegistryKey key = domains.OpenSubKey(name))
                            if (key != null && key.GetValue("TopDir") != null)
                                hosts.Add(HostName(key));
            hosts.Sort(StringComparer.OrdinalIgnoreCase);
            return hosts.ToArray();
        }

        static RegistryKey HostKey(string host, bool writable)
        {
            if (string.IsNullOrEmpty(host))
                return null;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(Domains + host, writable);
            if (key != null && key.GetValue("TopDir") == null)
            {
                key.Close();
                return null;
            }
            return key;
        }

        static RegistryKey UserKey(string host, string user, bool writable)
        {
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(user) || string.Compare(user, "_aliases", true) == 0)
                return null;
            return Registry.LocalMachine.OpenSubKey(Domains + host + @"\Users\" + user, writable);
        }

        static string HostOf(IntPtr hostInfo)
        {
            return ((IMAILHOSTINFO)Marshal.PtrToStructure(hostInfo, typeof(IMAILHOSTINFO))).szHostName;
        }

        static bool LoadUser(IntPtr userInfo, string host, string user)
        {
            using (RegistryKey key = UserKey(host, user, false))
            {
                if (key == null)
                    return false;
                IMAILUSERENTRY entry = (IMAILUSERENTRY)ReadFields(key, new IMAILUSERENTRY());
                entry.szUserID = LastPart(key.Name);
                Marshal.StructureToPtr(entry, userInfo, false);
                return true;
            }
        }

        /// <summary>A host key's stored "HostName" (Mono keeps key names in lower case), else the key's name.</summary>
        static string HostName(RegistryKey key)
        {
            string name = key.GetValue("HostName", "") as string;
            return string.IsNullOrEmpty(name) ? LastPart(key.Name) : name;
        }

        static string LastPart(string keyName)
        {
            return keyName.Substring(keyName.LastIndexOf('\\') + 1);
        }

        /// <summary>A struct field's value name: its name less the lower-case type prefix.</summary>
        static string ValueName(FieldInfo field)
        {
            int i = 0;
            while (i < field.Name.Length - 1 && char.IsLower(field.Name[i]))
                i++;
            return field.Name.Substring(i);
        }

        static void WriteFields(RegistryKey key, object record)
        {
            foreach (FieldInfo field in record.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = field.GetValue(record);
                if (field.FieldType == typeof(string))
                    key.SetValue(ValueName(field), value ?? "");
                else if (field.FieldType == typeof(bool))
                    key.SetValue(ValueName(field), (bool)value ? 1 : 0, RegistryValueKind.DWord);
                else
                    key.SetValue(ValueName(field), unchecked((int)Convert.ToInt64(value)), RegistryValueKind.DWord);
            }
        }

        static object ReadFields(RegistryKey key, object record)
        {
            foreach (FieldInfo field in record.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = key.GetValue(ValueName(field));
                if (field.FieldType == typeof(string))
                    field.SetValue(record, value == null ? "" : value.ToString());
                else if (value == null)
                    continue;
                else if (field.FieldType == typeof(bool))
                    field.SetValue(record, Convert.ToInt32(value) != 0);
                else if (field.FieldType == typeof(uint))
                    field.SetValue(record, unchecked((uint)Convert.ToInt32(value)));
                else
                    field.SetValue(record, Convert.ToInt32(value));
            }
            return record;
        }

        #endregion
    }
}
