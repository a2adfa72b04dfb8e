/*
 * Represents one mail alias of a host. The alias is stored as a named value under that host's
 * _aliases registry key, and this class converts between that value and an in-memory address list.
 * The raw string in RegValue decides the kind: a leading '|' makes it a program, a value longer
 * than four characters ending in .lst (any case) names a group file with one address per line, and
 * anything else is a comma-separated standard alias. The name-and-host constructor loads at once,
 * callers then edit the list or the kind, and Save writes the value and, for a group, the file.
 * Delete removes only the registry value.
 */
using System;
using System.ServiceProcess;
using System.Collections;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace IMailAPI_NET
{
    public class Alias : System.MarshalByRefObject
    {
        // alias name
        private string strName = "";
        // host
        private string strHost = "";
        // alias values
        private ArrayList array = new ArrayList();

        // registry path within HKEY_LOCAL_MACHINE
        private string RegKey = "HKEY_LOCAL_MACHINE\\software\\priveren\\imail\\domains\\";
        private string RegKeyEnd = "\\users\\_aliases";

        /// <summary>
        /// Raw registry value; the Program, Group and Standard getters classify the alias purely
        /// from this string, and their setters change the kind by rewriting it.
        /// </summary>
        private string RegValue = "";
        /// <summary>
        /// Full path of the group list file; it is taken from RegValue when a group loads or built
        /// by the Group setter, and Save deletes it when the alias is saved as another kind.
        /// </summary>
        string strFile = "";

        // API's
        [DllImport("IMailsec.dll")]
        private static extern bool IMailAliasExists(string HostName, string Alias);

        public Alias()
        {
        }

        /// <summary>
        /// Sets only the name; the host stays empty, so nothing is loaded and Save writes nothing
        /// until HostName is set.
        /// </summary>
        public Alias(string strName)
        {
            this.strName = strName;
        }

        public Alias(string strName, string strHost)
        {
            this.strName = strName;
            this.strHost = strHost;

            // Loads right away, so Addresses and the kind properties match the stored alias as
            // soon as construction ends.
            LoadAlias();
        }

        // return all addresses as delimited string
        public override string ToString()
        {
            // Joins the list with commas and no spaces, e.g. a@x and b@y give "a@x,b@y"; an empty
            // list gives an empty string.
            StringBuilder sbAliases = new StringBuilder();

            foreach (string strAddress in array)
            {
                sbAliases.Append(strAddress);
                sbAliases.Append(',');
            }

            // remove last comma
            if (sbAliases.Length > 0)
                sbAliases = sbAliases.Remove(sbAliases.Length - 1, 1);

            return sbAliases.ToString();
        }

        /// <summary>
        /// Replaces the list by splitting on commas and trimming each part, e.g. "a@x, b@y" gives
        /// a@x and b@y; an empty string yields one empty entry, and "a,,b" yields a, an empty entry
        /// and b.
        /// </summary>
        public void FromString(string strAlias)
        {
            bool Done = false;

            // clear old addresses
            array.Clear();

            // remove all addresses
            while (Done != true)
            {
                string strTmp;
                int Pos;
                // Find next delimiter
                Pos = strAlias.IndexOf(',');

                // if found, extract addresses
                if (Pos >= 0)
                {
                    strTmp = strAlias.Substring(0, Pos);
                    strAlias = strAlias.Substring(Pos + 1);
                }
                // no more addresses
                else
                {
                    strTmp = strAlias;
                    Done = true;
                }

                // not sure we want this, white space might be
                // allowed
                strTmp = strTmp.Trim();

                array.Add(strTmp);
            }
        }

        public void AddAddress(string strAddress)
        {
            // Null is ignored; duplicates are kept.
            if(strAddress != null)
                array.Add(strAddress);
        }

        public void RemoveAddress(string strAddress)
        {

            // remove matching addresses
            for (int i = 0; i < array.Count; i++)
            {
                // Case-insensitive match. RemoveAt shifts the next item into index i, so i steps
                // back and that item is tested too.
                if (string.Compare((string)array[i], strAddress, true) == 0)
                {
                    array.RemoveAt(i--);
                }
            }
        }

        public void ClearAddresses()
        {
            array.Clear();
        }

        public void Delete()
        {
            if (strName == null)
                return;

            // Unlike the field of the same name, this path has no hive prefix, because OpenSubKey
            // takes a path relative to Registry.LocalMachine.
            string RegKey = "software\\priveren\\imail\\domains\\";
            string RegKeyEnd = "\\users\\_aliases";

            RegistryKey RootKey = Registry.LocalMachine;
            // Opened writable so the value can be deleted. A missing key or value is ignored.
            RegistryKey AliasKey = RootKey.OpenSubKey(RegKey + strHost + RegKeyEnd, true);

            try
            {
                if (AliasKey != null)
                    AliasKey.DeleteValue(strName);
            }
            catch
            {
            }
            if (AliasKey != null)
                AliasKey.Close();

        }

        public void Save()
        {
            // Both name and host must be set and non-empty, otherwise nothing is written.
            if (strName.Length > 0 && strHost.Length > 0)
            {
                // Registry.SetValue takes the full path including the hive name and creates the
                // key if it is missing.
                string RegKey = this.RegKey + strHost + this.RegKeyEnd;

                // Program is tested before Group, so a command value that ends in .lst is still
                // saved as a program.
                if (Program == true)
                {
                    // A program keeps only the command string, and any group file left from an
                    // earlier Group setting is removed below.
                    Registry.SetValue(RegKey, strName, RegValue);

                    if (strFile.Length > 0 && File.Exists(strFile) == true)
                        File.Delete(strFile);
                }
                else if (Group == true)
                {
                    // For a group the registry value is the file path itself, so reloading sees
                    // the .lst suffix and reads the file.
                    Registry.SetValue(RegKey, strName, strFile);

                    // write out group file
                    StreamWriter sw = File.CreateText(strFile);
                    if(sw != null)
                    {
                        foreach(string strAddress in array)
                        {
                            sw.WriteLine( strAddress );
                        }
                    }
                    sw.Close();
                }
                else
                {
                    // write out standard alias comma delimited
                    StringBuilder sbAliases = new StringBuilder();

                    foreach(string strAddress in array)
                    {
                        sbAliases.Append(strAddress);
                        sbAliases.Append(',');
                    }

                    string strAliases = sbAliases.ToString();

                    // Drops the final comma, e.g. "a@x,b@y," becomes "a@x,b@y".
                    if(strAliases.Length > 0)
                        strAliases = strAliases.Substring(0, strAliases.Length - 1);

                    Registry.SetValue(RegKey, strName, strAliases);

                    if (strFile.Length > 0 && File.Exists(strFile) == true)
                        File.Delete(strFile);
                }
            }
        }

        private void LoadAlias()
        {
            if (strName.Length > 0 && strHost.Length > 0)
            {
                string RegKey = this.RegKey + strHost + this.RegKeyEnd;

                // A missing value, or a missing key (null), reads as "", which classifies the
                // alias as Standard and yields one empty address.
                RegValue = (string)Registry.GetValue(RegKey, strName, "") ?? "";

                // A program value leaves the list as it is, so a freshly built program alias has
                // no addresses.
                if (Group == true)
                {
                    // assign group file
                    strFile = RegValue;

                    // resolve file to addresses
                    ResolveGroup(RegValue);
                }
                else if (Standard == true)
                {
                    // resolve standard aliases
                    ResolveStandard(RegValue);
                }
            }
        }

        /// <summary>
        /// Splits on commas without trimming, unlike FromString, so "a@x, b@y" keeps the space
        /// before b@y; a trailing comma adds an empty last entry.
        /// </summary>
        private void ResolveStandard(string input)
        {
            array.Clear();
            bool Done = false;

            while (Done != true)
            {
                // find next comma
                int nComma = input.IndexOf(',');

                // no comma, last address
                if (nComma < 0)
                {
                    array.Add(input);
                    Done = true;
                }
                else
                {
                    // grab alias text
                    string temp = input.Substring(0, nComma);
                    array.Add(temp);

                    // grab rest of addresses
                    input = input.Substring(nComma + 1);
                }
            }
        }

        // resolves groups into individual aliases
        private void ResolveGroup(string strFile)
        {
            // If the file is missing the list stays empty; each line is trimmed, and blank lines
            // become empty entries.
            array.Clear();

            // check for alias file
            if (File.Exists(strFile) == true)
            {
                StreamReader sr = File.OpenText(strFile);
                if (sr != null)
                {
                    string Address;

                    // read file, load each alias
                    while ((Address = sr.ReadLine()) != null)
                    {
                        Address = Address.Trim();
                        array.Add(Address);
                    }

                    sr.Close();
                }
            }
        }

        public string Name
        {
            get
            {
                return strName;
            }
            set
            {
                strName = value;
            }
        }

        public string HostName
        {
            get
            {
                return strHost;
            }
            set
            {
                strHost = value;
            }
        }

        public string CommandLine
        {
            get
            {
                // Strips the leading '|' and surrounding spaces, e.g. "| prog.exe -x" gives
                // "prog.exe -x"; a bare "|" gives an empty string.
                if (Program == true && RegValue.Length > 1)
                    return RegValue.Substring(1).Trim();
                return "";
            }
            set
            {
                // Writes "| " before the command, so the value reads back as a program and the
                // getter returns the command trimmed.
                RegValue = "| " + value;
            }
        }

        public string FileName
        {
            get
            {
                return strFile;
            }
            set
            {
                strFile = value;
            }
        }

        public ArrayList Addresses
        {
            get
            {
                // Returns the live list, so changes made through it are what Save writes.
                return array;
            }
        }

        public bool Program
        {
            get
            {
                if (RegValue.Length > 0)
                {
                    // is program?
                    if (RegValue[0] == '|')
                        return true;
                }

                return false;
            }
            set
            {
                // The assigned value is ignored: any assignment adds a leading '|' if missing,
                // e.g. "" becomes "|" and "a@x" becomes "|a@x", keeping the rest as the command.
                if (RegValue.Length < 1)
                    RegValue = "|";
                else
                {
                    if (RegValue[0] != '|')
                        RegValue = "|" + RegValue;
                }
            }
        }

        public bool Standard
        {
            get
            {
                if (Program != true && Group != true)
                    return true;
                return false;
            }
            set
            {
                // Any assignment, true or false, empties the raw value, which makes both Program
                // and Group read false.
                RegValue = String.Empty;
            }
        }



        public bool Group
        {
            get
            {
                // Needs more than four characters, so a bare ".lst" is not a group;
                // C:\mail\sales.LST qualifies.
                if (RegValue.Length > 4)
                {
                    // is file specification? must end in .lst
                    if (String.Compare(RegValue.Substring(RegValue.Length - 4), ".lst", true) == 0)
                        return true;
                }

                return false;
            }
            // set group operation and local storage directory
            set
            {
                // Get primary domain (group storage directory)
                DomainData data = new DomainData(strHost);

                if (data != null)
                {
                    // The assigned value is ignored; the path is built from the host's TopDir and
                    // the alias name, e.g. C:\mail\dom and sales give C:\mail\dom\sales.lst, and
                    // RegValue is set to the same path so Group now reads true.
                    strFile = data.TopDir + "\\" + strName + ".lst";

                    RegValue = strFile;
                }
            }
        }

        public static bool AliasExists(string Host, string Alias)
        {
            // Calls the native IMailsec.dll export directly, needing no instance and ignoring any
            // unsaved Alias object.
            return IMailAliasExists(Host, Alias);
        }
    }
}
