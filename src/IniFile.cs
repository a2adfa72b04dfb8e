/*
 * Reads and writes values in one INI file through the Win32 private profile functions, using the
 * file path given at construction.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Text;

namespace IMailAPI_NET
{
    public class IniFile : System.MarshalByRefObject
    {
        /// <summary>
        /// The field is public and writable, so changing it redirects all later reads and writes.
        /// </summary>
        public string path;

        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key,
            string val, string filePath);

        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section,
            string key, string def, StringBuilder retVal, int size,
            string filePath);

        [DllImport("kernel32")]
        static extern UInt32 GetPrivateProfileInt(string AppName, string KeyName, int nDefault, string File);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }
       
        public void IniWriteValue( string Section, string Key, string Value )
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        public string IniReadValue( string Section, string Key )
        {
            // The buffer holds 255 characters including the terminator, so a longer value comes
            // back cut to 254. A missing key returns the empty-string default.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, path);
            return temp.ToString();
        }

        public UInt32 IniReadInt( string Section, string Key, int Default )
        {
            return GetPrivateProfileInt( Section, Key, Default, path );
        }
    }
}
