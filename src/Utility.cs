using System;
using System.IO;
using System.Net;
using System.Collections;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace IMailAPI_NET
{
    /// <summary>
    /// class Utility contains some helper functions.
    /// </summary>
    public class Utility : MarshalByRefObject
    {
        #region DLLImport
        [DllImport("IMailsec.dll")]
        extern private static int SaveIMailRegKeys(string FileName);

        [DllImport("IMailsec.dll")]
        extern private static int RestoreIMailRegKeys(String Filename);
        #endregion

        /// <summary>
        /// Creates a constructor object for IMail.Utility
        /// </summary>
        public Utility()
        {
        }

        /// <summary>
        /// Backup IMail registry key to specified FileName
        /// </summary>
        public static int BackupRegistry(string FileName)
        {
            return SaveIMailRegKeys(FileName);
        }

        /// <summary>
        /// Restore IMail registry key from FileName
        /// </summary>
        public static int RestoreRegistry(string FileName)
        {
            return RestoreIMailRegKeys(FileName);
        }

        /// <summary>
        /// Retrieve an available IP address
        /// </summary>
        public static ArrayList AvailableIpAddressList()
        {
            // Dns.GetHostAddresses with an empty name returns the addresses of the local host.
            IPAddress[] addresses = Dns.GetHostAddresses("");
            ArrayList alList = new ArrayList();

            // An address is offered only when no domain key named after it holds an "Official"
            // value, so addresses already bound to a domain are left out.
            foreach (IPAddress address in addresses)
            {
                // Registry.GetValue returns null both when the key is missing and when the value
                // is missing, so either case counts as available.
                if (Registry.GetValue((@"HKEY_LOCAL_MACHINE\software\priveren\imail\domains\" + address.ToString()), "Official", null) == null)
                {
                    alList.Add(address.ToString());
                }
            }
            return alList;
        }

        /// <summary>
        /// This functions copies a registry key and all of its values, including subkeys, to new key.
        /// The letters to use for the root might appear off, but this is because for some reason the function
        /// doesn't take the whole name (since the registry is one big file), it only takes up to the first few \'s
        /// </summary>
        public static void CopyRegKey(string OldKey, string NewKey, string Root, RegistryKey rk)
        {
            //Declare Key, Value, Data Objects
            object oData;

            //Open the Old and New Keys
            RegistryKey rkOld = rk.OpenSubKey(OldKey);
            // CreateSubKey runs before the null check, so the new key is created even when the old
            // key does not exist.
            RegistryKey rkNew = rk.CreateSubKey(NewKey);
            if (rkOld == null || rkNew == null)
                return;

            //Get the Values from the Old Key
            string[] saValueNames = rkOld.GetValueNames();
            string[] saSubKeys = rkOld.GetSubKeyNames();

            //Copy the Values to the New Key
            foreach (string sValueName in saValueNames)
            {
                // Each value is copied as stored, with its kind and unexpanded.
                oData = rkOld.GetValue(sValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                rkNew.SetValue(sValueName, oData, rkOld.GetValueKind(sValueName));

            } //Copy them
            rkOld.Close();
            rkNew.Close();

            // Subkeys are copied by recursion on the relative paths, so every level ends up under
            // NewKey with the same names.
            foreach (string sKey in saSubKeys)
            {
                CopyRegKey(OldKey + '\\' + sKey, NewKey + '\\' + sKey, Root, rk);
            }

        } //CopyKey


        /// <summary>
        /// Validate a Subnet Mask eg: 255.0.0.0
        /// </summary>
        /// <param name="strMask">Subnet String</param>
        public static bool IsValidMask(string strMask)
        {
            string[] masks = strMask.Split('.');

            // if we don't have 4 parts it is not a valid mask.
            if (masks.Length != 4)
                return false;

            for (int i = 0; i < 4; i++)
            {
                // if the part is missing it is not valid.
                if (masks[i].Length == 0)
                    return false;

                // if this number is greater than 255 than it will overflow
                // and return a false as well.
                try
                {
                    // Each part must parse as a byte, 0 to 255; "256" or "abc" throw and make the
                    // mask invalid. Only the range is checked, not whether the bits are
                    // contiguous.
                    Convert.ToByte(masks[i]);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Create a new directory.
        /// </summary>
        /// <param name="sPath">Path</param>
        static public bool CreateNewDirectory(string sPath)
        {

            try
            {
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists, so true is returned in that case too.
                System.IO.Directory.CreateDirectory(sPath);
                return true;
            }
            catch
            {
                return false;
            }

        }

		/// <summary>
		/// Check if string is valid IP Address
		/// </summary>
		/// <param name="strIPAddress">IP Address string</param>
		static public bool IsValidIPAddress(string strIPAddress)
		{
			IPAddress address = null;
			// IPAddress.TryParse also accepts IPv6 text and short forms such as "1", which it
			// reads as an IPv4 address.
			return IPAddress.TryParse(strIPAddress, out address);
        }
	}
}
