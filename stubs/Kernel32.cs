// Stand-in for kernel32's profile-string functions (GetPrivateProfileString, GetPrivateProfileInt,
// WritePrivateProfileString), which IniFile uses and this machine does not have.
using System;
using System.Collections.Generic;
using System.IO;

namespace NativeStubs
{
    public static class Kernel32
    {
        public static int GetPrivateProfileString(IntPtr section, IntPtr key, IntPtr def, IntPtr retVal, int size, IntPtr file)
        {
            // A null section or key makes Read return null, so this stub copies the default.
            // Windows instead copies all section names, or all key names of the section, each
            // ended by a null character.
            string value = Read(Native.Str(section), Native.Str(key), Native.Str(file));
            return Native.Put(retVal, value ?? Native.Str(def) ?? "", size);
        }

        public static uint GetPrivateProfileInt(IntPtr appName, IntPtr keyName, int nDefault, IntPtr file)
        {
            string value = Read(Native.Str(appName), Native.Str(keyName), Native.Str(file));
            if (value == null)
                return (uint)nDefault;
            int end = value.Length > 0 && value[0] == '-' ? 1 : 0;
            while (end < value.Length && char.IsDigit(value[end]))
                end++;
            int result;
            return int.TryParse(value.Substring(0, end), out result) ? (uint)result : 0;
        }

        public static int WritePrivateProfileString(IntPtr section, IntPtr key, IntPtr val, IntPtr file)
        {
            string strSection = Native.Str(section), strKey = Native.Str(key), strValue = Native.Str(val);
            string path = FilePath(Native.Str(file));
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int start = FindSection(lines, strSection);
            if (start < 0)
            {
                if (strKey == null || strValue == null)
                    return 1;
                lines.Add("[" + strSection + "]");
                start = lines.Count - 1;
            }
            int end = SectionEnd(lines, start);
            if (strKey == null)
            {
                lines.RemoveRange(start, end - start);
            }
            else
            {
                int at = FindKey(lines, start + 1, end, strKey);
                if (strValue == null)
                {
                    if (at >= 0)
                        lines.RemoveAt(at);
                }
                else if (at >= 0)
                    lines[at] = strKey + "=" + strValue;
                else
                    lines.Insert(end, strKey + "=" + strValue);
            }
            File.WriteAllLines(path, lines.ToArray());
            return 1;
        }

        /// <summary>The value of a key, or null when the file, section or key is missing.</summary>
        static string Read(string section, string key, string file)
        {
            string path = FilePath(file);
            if (section == null || key == null || !File.Exists(path))
                return null;
            List<string> lines = new List<string>(File.ReadAllLines(path));
            int start = FindSection(lines, section);
            if (start < 0)
                return null;
            int end = SectionEnd(lines, start);
            int at = FindKey(lines, start + 1, end, key);
            return at < 0 ? null : lines[at].Substring(lines[at].IndexOf('=') + 1).Trim();
        }

        /// <summary>A bare file name lies in the folder WINDIR names, else in the current folder.</summary>
        static string FilePath(string file)
        {
            file = Native.LocalPath(file);
            if (file.IndexOf('/') >= 0)
                return file;
            return Path.Combine(Environment.GetEnvironmentVariable("WINDIR") ?? Directory.GetCurrentDirectory(), file);
        }

        static bool IsSection(string line)
        {
            string s = line.Trim();
            return s.StartsWith("[") && s.IndexOf(']') > 0;
        }

        static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string s = lines[i].Trim();
                if (IsSection(s) && string.Compare(s.Substring(1, s.IndexOf(']') - 1).Trim(), section, true) == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>The line after a section's last line: the next section's header, or the end.</summary>
        static int SectionEnd(List<string> lines, int start)
        {
            int end = start + 1;
            while (end < lines.Count && !IsSection(lines[end]))
                end++;
            return end;
        }

        static int FindKey(List<string> lines, int from, int to, string key)
        {
            for (int i = from; i < to; i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Compare(lines[i].Substring(0, eq).Trim(), key, true) == 0)
                    return i;
            }
            return -1;
        }
    }
}
