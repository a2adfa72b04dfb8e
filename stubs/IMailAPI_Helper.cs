// Stand-in for IMailAPI_Helper.dll.
//  - DNS blacklists (blc*, ble*): real work. A collection holds the entries of the master list
//    (domain "") or of one domain, read from and saved to registry keys of this stand-in's own,
//    Software\Priveren\IMail\BlackListStandIn\<domain, or _master>\<n>. Handles are small
//    numbers unique in this process.
//  - The queue manager's commands (StartQueueRun, ResetFromRegistry, ClearCache, ClearSkip,
//    SendNow) and the LDAP server's (InitLDAP3, SyncLDAP3): neither server is on this machine.
//    These are plain stand-ins; the LDAP ones only note the domains they are asked for in
//    LdapRequests.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using IMailAPI_NET;
using Microsoft.Win32;

namespace NativeStubs
{
    public static class IMailAPI_Helper
    {
        const string Store = @"Software\Priveren\IMail\BlackListStandIn\";

        class Entry
        {
            public bool IsMaster, Enabled = true, TCPFirstOrReject, Deleted;
            public string Name = "", DomainName = "", CheckZone = "";
            public uint Type;
        }

        class Collection
        {
            public string Domain = "";
            public List<uint> Entries = new List<uint>();
        }

        static readonly Dictionary<uint, Collection> collections = new Dictionary<uint, Collection>();
        static readonly Dictionary<uint, Entry> entries = new Dictionary<uint, Entry>();
        static uint nextHandle = 1;

        /// <summary>The domains InitLDAP3 and SyncLDAP3 were asked for, as "Init:host" or "Sync:host".</summary>
        public static readonly List<string> LdapRequests = new List<string>();

        #region DNS blacklist collections

        public static void blcInit(IntPtr hBLC)
        {
            lock (collections)
            {
                collections[nextHandle] = new Collection();
                Marshal.WriteInt32(hBLC, (int)nextHandle++);
            }
        }

        public static void blcTerm(uint hBLC)
        {
            lock (collections)
                collections.Remove(hBLC);
        }

        /// <summary>Fills the collection with the stored entries of the domain ("" for the master list).</summary>
        public static void blcInitDomain(uint hBLC, IntPtr domain)
        {
            Collection c = collections[hBLC];
            c.Domain = Native.Str(domain) ?? "";
            c.Entries.Clear();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Store + KeyName(c.Domain)))
            {
                if (key == null)
                    return;
                List<string> names = new List<string>(key.GetSubKeyNames());
                names.Sort((a, b) => int.Parse(a).CompareTo(int.Parse(b)));
                foreach (string name in names)
                    using (RegistryKey k = key.OpenSubKey(name))
                    {
                        Entry e = new Entry
                        {
                            IsMaster = (int)k.GetValue("IsMaster", 0) != 0,
                            Enabled = (int)k.GetValue("Enabled", 1) != 0,
                            TCPFirstOrReject = (int)k.GetValue("TCPFirstOrReject", 0) != 0,
                            Name = (string)k.GetValue("Name", ""),
                            DomainName = (string)k.GetValue("DomainName", ""),
                            CheckZone = (string)k.GetValue("CheckZone", ""),
                            Type = unchecked((uint)(int)k.GetValue("Type", 0)),
                        };
                        c.Entries.Add(NewEntry(e));
                    }
            }
        }

        /// <summary>The entry after hBLE (from the first when hBLE is 0), passing over deleted ones.</summary>
        public static int blcGetNextEntry(uint hBLC, IntPtr hBLE, IntPtr info)
        {
            Collection c = collections[hBLC];
            int at = c.Entries.IndexOf(unchecked((uint)Marshal.ReadInt32(hBLE))) + 1;
            while (at < c.Entries.Count && entries[c.Entries[at]].Deleted)
                at++;
            if (at >= c.Entries.Count)
                return 0;
            Entry e = entries[c.Entries[at]];
            BlackListEntryInfo result = new BlackListEntryInfo();
            result.m_bTCPFirstOrReject = e.TCPFirstOrReject;
            result.m_bIsMaster = e.IsMaster;
            result.m_bIsEnabled = e.Enabled;
            result.m_lType = e.Type;
            result.m_strName = e.Name;
            result.m_strDomainName = e.DomainName;
            result.m_strCheckZone = e.CheckZone;
            Marshal.StructureToPtr(result, info, false);
            Marshal.WriteInt32(hBLE, (int)c.Entries[at]);
            return 1;
        }

        public static void blcAppend(uint hBLC, uint hBLE)
        {
            Collection c = collections[hBLC];
            if (entries.ContainsKey(hBLE) && !c.Entries.Contains(hBLE))
                c.Entries.Add(hBLE);
        }

        /// <summary>Writes the entries not marked deleted, in their order.</summary>
        public static void blcSave(uint hBLC)
        {
            Collection c = collections[hBLC];
            Registry.LocalMachine.DeleteSubKeyTree(Store + KeyName(c.Domain), false);
            int n = 0;
            foreach (uint h in c.Entries)
            {
                Entry e = entries[h];
                if (e.Deleted)
                    continue;
                using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Store + KeyName(c.Domain) + "\\" + n++))
                {
                    k.SetValue("IsMaster", e.IsMaster ? 1 : 0, RegistryValueKind.DWord);
                    k.SetValue("Enabled", e.Enabled ? 1 : 0, RegistryValueKind.DWord);
                    k.SetValue("TCPFirstOrReject", e.TCPFirstOrReject ? 1 : 0, RegistryValueKind.DWord);
                    k.SetValue("Name", e.Name);
                    k.SetValue("DomainName", e.DomainName);
                    k.SetValue("CheckZone", e.CheckZone);
                    k.SetValue("Type", unchecked((int)e.Type), RegistryValueKind.DWord);
                }
            }
        }

        #endregion

        #region DNS blacklist entries

        /// <summary>A new entry, enabled until set otherwise.</summary>
        public static void bleInit(IntPtr hBLE)
        {
            Marshal.WriteInt32(hBLE, (int)NewEntry(new Entry()));
        }

        public static void bleToggleDeleted(uint hBLE) { entries[hBLE].Deleted = !entries[hBLE].Deleted; }
        public static void bleSetIsMaster(uint hBLE, byte value) { entries[hBLE].IsMaster = value != 0; }
        public static void bleSetName(uint hBLE, IntPtr name) { entries[hBLE].Name = Native.Str(name) ?? ""; }
        public static void bleSetDomainName(uint hBLE, IntPtr name) { entries[hBLE].DomainName = Native.Str(name) ?? ""; }
        public static void bleSetCheckZone(uint hBLE, IntPtr zone) { entries[hBLE].CheckZone = Native.Str(zone) ?? ""; }
        public static void bleSetIsRejectImmediate(uint hBLE, byte value) { entries[hBLE].TCPFirstOrReject = value != 0; }
        public static void bleSetIsTCPFirst(uint hBLE, byte value) { entries[hBLE].TCPFirstOrReject = value != 0; }
        public static void bleSetIsEnabled(uint hBLE, byte value) { entries[hBLE].Enabled = value != 0; }
        public static void bleSetType(uint hBLE, uint type) { entries[hBLE].Type = type; }

        static uint NewEntry(Entry e)
        {
            lock (collections)
            {
                entries[nextHandle] = e;
                return nextHandle++;
            }
        }

        static string KeyName(string domain)
        {
            return domain.Length == 0 ? "_master" : domain;
        }

        #endregion

        #region Queue manager and LDAP server (plain stand-ins)

        public static void StartQueueRun() { }
        public static void ResetFromRegistry() { }
        public static void ClearCache() { }
        public static void ClearSkip() { }
        public static void SendNow(IntPtr path) { }
        public static void InitLDAP3(IntPtr domain) { LdapRequests.Add("Init:" + Native.Str(domain)); }
        public static void SyncLDAP3(IntPtr domain) { LdapRequests.Add("Sync:" + Native.Str(domain)); }

        #endregion
    }
}
