  using System;
  using System.Runtime.InteropServices;
  using System.Xml.Serialization;
  using System.DirectoryServices;

  using Microsoft.Win32;

  namespace IMailAPI_NET
  {
    /// <summary>
    /// Settings of a single mail host.
    /// </summary>    
    public class DomainData : System.MarshalByRefObject, IComparable
    {
      public enum DBTYPES
      {
        IMail = 0,
        External,
        NT,
        AD
      }    
   
      const int IHE_FLAG_NT = 0x00000010;
      const int IHE_FLAG_EXTERNAL = 0x00000020;
      const int IHE_FLAG_AD = 0x00000040;
      const int IHE_FLAG_DISABLEIM = 0x00002000;
      const string strKey = @"software\priveren\imail\domains\";
      const string strGlobalKey = @"\software\priveren\imail\global";
      const string strHKLM = @"HKEY_LOCAL_MACHINE";

      string ExtDll;
      string ExtDS;
      string ExtTable;
      string strOldIP;
      string strOldHost;
      bool bChangedIP;
      bool bChangedHost;

      string[] strPeerList;

      public IMAILHOSTINFO sHostInfo;            

      protected bool bLoaded;      

      [DllImport("IMailsec.dll")]
      private static extern bool GetIMailHostEntry(ref IMAILHOSTINFO HostInfo, 
                                                   System.Text.StringBuilder strHostName);

      [DllImport("IMailsec.dll")]
      private static extern bool SetIMailHostEntry(ref IMAILHOSTINFO HostInfo);

      [DllImport("IMailsec.dll")]
      private static extern bool DeleteIMailHostEntry(ref IMAILHOSTINFO HostInfo);

      [DllImport("IMailsec.dll")]
      private static extern UInt32 AuthorizedUser(ref IMAILHOSTINFO HostInfo, 
                                                  String UserID, 
                                                  String Password, 
                                                  UInt32 FlagMask, 
                                                  String unused1, 
                                                  String unused2, 
                                                  System.IntPtr unused3);

      [DllImport("IMailsec.dll")]
      private static extern bool LocateAliasedHost(System.Text.StringBuilder HostBuffer, 
                                                   System.Text.StringBuilder HostName);

      public DomainData()
      {
      }
      
      /// ///////////////////////////////////////////
      /// DomainData
      /// <summary>
      /// Standard constructor.  Should be called before
      /// calling any other domain method.
      /// </summary>
      /// <param name="strHost">
      /// Host name to load.
      /// </param>      
      public DomainData(String strHost)
      {
        bLoaded = LoadHost(strHost);
      }// DomainData

      /// ///////////////////////////////////////////
      /// Reload
      /// <summary>
      /// Re-Load the domain data for the current domain.
      /// </summary>
      public void Reload()
      {
        bLoaded = LoadHost(HostName);
      }// Reload

      /// ///////////////////////////////////////////
      /// LoadHost
      /// <summary>
      /// Loads a specific host.  At this time, each
      /// object of this type is associated with one
      /// IMail host.  However, in the future, this
      /// may be expanded to add/remove multiple hosts.
      /// </summary>
      /// <param name="strHost">
      /// Host name to be loaded
      /// </param>
      /// <returns>
      /// True on success, fail on error
      /// </returns>
      public bool LoadHost(String strHost)
      {
        // The first lookup uses the given name as is. When it fails and the name is empty, the
        // call is retried with whatever host name the first call left in sHostInfo, so an empty
        // name can still load a host.
        bLoaded = GetIMailHostEntry(ref sHostInfo, 
          new System.Text.StringBuilder(strHost));
        
        if(bLoaded == false && strHost.Length == 0)
        {
          bLoaded = GetIMailHostEntry(ref sHostInfo, 
              new System.Text.StringBuilder(sHostInfo.szHostName));
        }

        if(bLoaded == true)
        {
          // Strip trailing backslashes from the top directory.
          sHostInfo.szTopDir = sHostInfo.szTopDir.TrimEnd(new char[]{'\\'});
           
          // Get the peer list
          String keyString;
          keyString = strHKLM + @"\" + strKey + sHostInfo.szHostName;
          // This is null when the key or value is absent. SaveHost treats null as "remove the
          // PeerList value".
          strPeerList = (string[])Registry.GetValue(keyString, "PeerList", null);

          // UserDB is split as "dll*datasource*table". For example "x.dll*DSN*Users" gives ExtDll
          // "x.dll", ExtDS "DSN" and ExtTable "Users". Values of four characters or fewer, or
          // values that neither end in ".dll" nor hold a '*' after the first character, fall back
          // to odbcuser.dll under the system top directory.
          if(sHostInfo.szUserDB.Length > 4)
          {
            if( String.Compare(".dll", 
              sHostInfo.szUserDB.Substring(sHostInfo.szUserDB.Length - 4, 4), 
              true) == 0 || 
              sHostInfo.szUserDB.IndexOf('*') > 0 )
            {
              int nPos;
              nPos = sHostInfo.szUserDB.IndexOf('*');

              // A value ending in ".dll" with no '*' reaches the else branch, so the DLL name it
              // names is not kept.
              if(nPos >= 0)
              {
                ExtDll = sHostInfo.szUserDB.Substring(0, nPos);
                string strTemp = sHostInfo.szUserDB.Substring(nPos + 1);

                nPos = strTemp.IndexOf('*');

                // With only one '*', ExtTable keeps its previous value. It is not cleared here.
                if(nPos >= 0)
                {
                  ExtDS = strTemp.Substring(0, nPos);
                  ExtTable = strTemp.Substring(nPos + 1);
                }
                else
                {
                  ExtDS = strTemp;
                }
              }
              else
              {
                ExtDll = IMailSystem.TopDir + @"\odbcuser.dll";
                ExtDS = "IMAILSECDB";
              }
            }
            else
            {
              ExtDll = IMailSystem.TopDir + @"\odbcuser.dll";
              ExtDS = "IMAILSECDB";
            }
          }
          else
          {
            ExtDll = IMailSystem.TopDir + @"\odbcuser.dll";
            ExtDS = "IMAILSECDB";
          }
        }

        return bLoaded;
      }// LoadHost

      /// ///////////////////////////////////////////
      /// GetInboundRules
      /// <summary>
      /// Returns a collection of the inbound RuleList
      /// for the current domain.
      /// </summary>
      /// <returns>
      /// RulesCollection object.
      /// </returns>
      public RulesCollection GetInboundRules()
      {
        return new RulesCollection(TopDir + @"\rules.ima");
      }// GetInboundRules

      /// ///////////////////////////////////////////
      /// GetOutboundRules
      /// <summary>
      /// Returns a collection of the outbound RuleList
      /// for the current domain.
      /// </summary>
      /// <returns>
      /// RulesCollection object.
      /// </returns>
      public RulesCollection GetOutboundRules()
      {
        return new RulesCollection(TopDir + @"\orules.ima");
      }// GetOutboundRules

      /// ///////////////////////////////////////////
      /// FindVirtualIPAddress
      /// <returns>
      /// New Virtual IP Address.
      /// </returns>
      private string FindVirtualIPAddress()
      {
        // Probes $virtual1, $virtual2 and so on under the domains key and returns the first name
        // that has no subkey. If 1 and 2 exist, the result is "$virtual3".
        bool b = false;
        int i=1;
        RegistryKey key = Registry.LocalMachine;

        while(!b)
        {
          RegistryKey virtualKey;
          virtualKey = key.OpenSubKey(strKey+@"$virtual"+i.ToString());
          if (virtualKey == null)
          {
           b = true;
          }
          else
          {
            virtualKey.Close();
            i++;
          }
        }
        return @"$virtual"+i.ToString();
      }

      /// ///////////////////////////////////////////
      /// SaveHost
      /// <summary>
      /// Saves the current domain if any changes were made.
      /// If the bNew flag is set to true, then a new host is
      /// created
      /// </summary>
      /// <param name="bNew">
      ///   True if a new host should be added.  False if the
      /// host should be created.
      /// </param>
      /// <returns>
      ///   True if the host was successfully saved.
      /// </returns>
      public bool SaveHost(bool bNew)
      {
        // UserDB is always rebuilt from the External fields before saving, so any direct change
        // made through the UserDB setter is overwritten here.
        if(ExtTable!=null)
          sHostInfo.szUserDB = ExtDll+'*'+ExtDS+'*'+ExtTable;
        else
          sHostInfo.szUserDB = ExtDll+'*'+ExtDS;

        // If the host IP is $virtual, we need to find
        // a unique virtual address.
       
        // If the host doesn't exist, we need to create
        // the topdir.
        if(bNew && !System.IO.Directory.Exists(sHostInfo.szTopDir))
        {
          System.IO.Directory.CreateDirectory(sHostInfo.szTopDir);
        }

        // Fix up the registry key if the IP or host
        // changed
        RegistryKey localMachine;
        
        // A rename copies the whole old registry tree to the new name before deleting the old one.
        // The IP key's "Official" value is updated here only when the IP is not also changing,
        // because the IP block below writes it anyway.
        if(bChangedHost && !bNew)
        {          
          localMachine = Registry.LocalMachine;
          Utility.CopyRegKey(strKey+strOldHost, strKey+sHostInfo.szHostName, strHKLM, localMachine);

          if(!bChangedIP)
          {
            Registry.SetValue(strHKLM+@"\"+strKey+IPAddress, "Official", sHostInfo.szHostName);
          }

          localMachine.DeleteSubKeyTree(strKey+strOldHost);
          bChangedHost = false;

          // Check to see if we are the default host, if so switch
          // So that the new name is the default host
          string strDefHost;
          strDefHost = Registry.GetValue(strHKLM + strGlobalKey, 
                                        "defhost", "").ToString();

          // The global default host follows the rename, compared without regard to case. Otherwise
          // it would name a host key that no longer exists.
          if(String.Compare(strDefHost,strOldHost,true) == 0)
          {
            Registry.SetValue(strHKLM + strGlobalKey, 
                            "defhost", sHostInfo.szHostName);
          }
        }

        // Must run after the rename block so that "Official" is written with the new host name.
        if(bChangedIP && !bNew)
        {
          // "virtual" or the marker "$virtual" asks for a unique virtual address.
          if (String.Compare("virtual",IPAddress,true)==0 || String.Compare("$virtual",IPAddress,true)==0)
          {
            sHostInfo.szIPAddr = FindVirtualIPAddress();
          }
          localMachine = Registry.LocalMachine;
          // The new IP key is created before the old one is deleted. DeleteSubKey throws if the
          // old key has subkeys.
          localMachine.CreateSubKey(strKey+IPAddress).Close();

          Registry.SetValue(strHKLM+@"\"+strKey+IPAddress, "Official", sHostInfo.szHostName);
                        
          localMachine.DeleteSubKey(strKey+strOldIP);

          bChangedIP = false;
        }

        // A new host has no older name or address to move, so its changes are settled here.
        if(bNew)
          bChangedHost = bChangedIP = false;

        // New hosts get a fresh unique virtual name here, because the blocks above skip new hosts.
        if( bNew && 
            (String.Compare("virtual", IPAddress, true)==0 || String.Compare("$virtual", IPAddress, true)==0) )
          sHostInfo.szIPAddr = FindVirtualIPAddress();

        string strHostKey;
        strHostKey = strHKLM + @"\" + strKey + sHostInfo.szHostName;
        if(strPeerList != null)
          Registry.SetValue(strHostKey, "PeerList", strPeerList);
        else
        {
          try
          {
            // The PeerList value is deleted from the host's own key. Any failure is ignored so
            // that the save still reaches SetIMailHostEntry.
            using(RegistryKey hostKey = Registry.LocalMachine.OpenSubKey(strKey+sHostInfo.szHostName, true))
              hostKey.DeleteValue("PeerList");
          }
          catch(Exception)
          {
          }
        }
        // Only this native call's result is returned. The registry edits above are not rolled back
        // if it fails.
        return SetIMailHostEntry(ref sHostInfo);
      }// SaveHost

      /// ///////////////////////////////////////////
      /// DeleteHost
      /// <summary>
      /// Deletes a host.
      /// </summary>
      /// <returns>
      /// True on success, false on error.
      /// </returns>
      public bool DeleteHost()
      {
        // Check to see if we are the default host, if so clear
        // the default host
        string strDefHost;
        // The global default host is cleared before the native delete runs, so it stays cleared
        // even if that delete fails.
        strDefHost = Registry.GetValue(strHKLM + strGlobalKey, 
                                        "defhost", "").ToString();

        if(String.Compare(strDefHost,sHostInfo.szHostName,true) == 0)
        {
          Registry.SetValue(strHKLM + strGlobalKey, 
                          "defhost", "");
        }

        return DeleteIMailHostEntry(ref sHostInfo);
      }// DeleteHost

      /// ///////////////////////////////////////////
      /// IsAuthorizedUser
      /// <summary>
      /// Check if the user ID and Password are valid.
      /// Returns the service flags if the user is authorized.
      /// </summary>
      /// <param name="UserID">
      /// User ID to verify.
      /// </param>
      /// <param name="Password">
      /// Password
      /// </param>
      /// <param name="FlagMask">
      /// Service flags to relay for removing nonset services.
      /// </param>
      /// <returns>
      /// Flag values for services.  0 means failure.
      /// </returns>
      public UInt32 IsAuthorizedUser(string UserID, string Password, UInt32 FlagMask)
      {
        return AuthorizedUser(ref sHostInfo, UserID, Password, FlagMask, "", "", new System.IntPtr(0));      
      }// IsAuthorizedUser

      /// ///////////////////////////////////////////
      /// IsAuthorizedUser
      /// <summary>
      /// Simplified version that just returns
      /// true or false.
      /// </summary>
      /// <param name="UserID">
      /// User ID to verify.
      /// </param>
      /// <param name="Password">
      /// Password
      /// </param>
      /// <returns>
      /// true if ok, false if fails.
      /// </returns>
      public bool IsAuthorizedUser(string UserID, string Password)
      {
        UInt32 ret;

        // Asks with every flag in the low 28 bits and treats bit 0x40000000 of the reply as
        // "authorized". The other returned flags are dropped.
        ret = AuthorizedUser(ref sHostInfo, UserID, Password, UserData.IUE_FLAG_ACTIVEMASK, "", "", new System.IntPtr(0));      

        if((ret & UserData.IUE_FLAG_AUTHORIZED) != 0)
          return true;

        return false;
      }// IsAuthorizedUser

      /// ///////////////////////////////////////////
      /// IsDefHost
      /// <summary>
      /// Checks if the domain is the default host for the server.
      /// </summary>
      /// <returns>
      /// true/false
      /// </returns>
      public bool IsDefHost()
      {
        // Check to see if we are the default host
        string strDefHost;
        strDefHost = Registry.GetValue(strHKLM + strGlobalKey, 
          "defhost", "").ToString();

        if(String.Compare(strDefHost,sHostInfo.szHostName,true) == 0)
        {
          return true;
        }        
        else
          return false;
      }// IsDefHost

      /// ///////////////////////////////////////////
      /// FindAliasedHost
      /// <summary>
      /// Finds an alias for a given domain.
      /// </summary>
      /// <param name="HostBuffer">
      /// Buffer for return value.
      /// </param>
      /// <param name="HostName">
      /// Host name to locate.
      /// </param>
      /// <returns>
      /// true/false
      /// </returns>
      public bool FindAliasedHost(ref System.Text.StringBuilder HostBuffer, String HostName)
      {
        bool b;
        
        // Holds up to 256 characters. HostBuffer is replaced only on success, so on failure the
        // caller's buffer is left unchanged.
        System.Text.StringBuilder sbAliasedHost = new System.Text.StringBuilder(256);

        b = LocateAliasedHost (sbAliasedHost, new System.Text.StringBuilder(HostName));

        if(b)
          HostBuffer = sbAliasedHost;

        return b;
      }// FindAliasedHost

      /// ///////////////////////////////////////////
      /// GetUsers
      /// <summary>
      /// Gets a user collection.
      /// </summary>
      /// <returns>
      /// A user collection that can be iterated through.
      /// </returns>
      public UserCollection GetUsers()
      {
        if(HostName != null)
          return new UserCollection(HostName);

        return null;
      }// GetUsers

      /// ///////////////////////////////////////////
      /// TestADDomain
      [DllImport("IMailsec.dll")]
      private static extern Int32 TestActiveDirectory (String lpszContext, 
                                                  ref Int64 lpCount, 
                                                  String lpszNameSpec);
      public Int64 TestADDomain(String strContext, String strNameSpec)
      {
        Int64 lpCount=0;
        Int32 ret;

        ret = TestActiveDirectory(strContext, ref lpCount, strNameSpec);

        // Any negative native result is turned into -1. Otherwise the count filled in by the call
        // is returned.
        if(ret < 0)
          return -1;

        return lpCount;
      }// TestADDomain

      /// ///////////////////////////////////////////
      /// DefaultNamingContext
      public String DefaultNamingContext()
      {

        try
        {
          using(DirectoryEntry root = new DirectoryEntry(@"LDAP://rootDSE", null, null, AuthenticationTypes.Secure))
            return "LDAP://"+(String)root.Properties["defaultNamingContext"].Value;
        }
        catch 
        {
          return "LDAP://";
        }
      }
      /// ///////////////////////////////////////////
      /// Properties
      /// <summary>
      /// Returns true if the domain is loaded.  This should
      /// only return false with LoadHost is not called.
      /// </summary>
      public bool IsDomainLoaded
      {
        get {return bLoaded;}
      }

      /// ///////////////////////////////////////////
      /// HostName
      /// <summary>
      /// Host Name.
      /// </summary>
      public String HostName
      {
        set
        {
          // The first rename remembers the original name in strOldHost. Later renames before a
          // save keep that first name, so SaveHost moves the key that actually exists. A case-only
          // change is ignored.
          if(String.Compare(value,sHostInfo.szHostName,true)!=0)
          {
            if(!bChangedHost)
            {
              strOldHost = sHostInfo.szHostName;
              bChangedHost = true;
              sHostInfo.szHostName = value;
            }
            else
            {
              sHostInfo.szHostName = value;
            }
          }
        }
        get {return sHostInfo.szHostName;} 
      }// HostName

      /// ///////////////////////////////////////////
      /// Aliases
      /// <summary>
      /// Host aliases.
      /// </summary>
      public String Aliases
      {
        set {sHostInfo.szAliases = value;}
        get {return sHostInfo.szAliases;}
      }// Aliases

      /// ///////////////////////////////////////////
      /// IPAddress
      /// <summary>
      /// IP Address for host name.
      /// </summary>
      public String IPAddress
      {
        get {return sHostInfo.szIPAddr;}
        set 
        {
          if(String.Compare(value,sHostInfo.szIPAddr,true)!=0)
          {
            // Moving from one '$' virtual address to another is ignored. This throws on an empty
            // new or current address.
            if(value[0] == '$' && sHostInfo.szIPAddr[0] == '$')
            {
              // Virtual host logic.  Do not set anything if the IP Address is
              // currently virtual and we are setting it to be virtual.  
            }
            else
            {
              if(!bChangedIP)
              {
                // As with HostName, only the first IP change before a save records strOldIP.
                strOldIP = sHostInfo.szIPAddr;
                bChangedIP = true;
                sHostInfo.szIPAddr = value;
              }
              else
              {
                sHostInfo.szIPAddr = value;
              }
            }
          }
        } 
      }// IPAddress

      /// ///////////////////////////////////////////
      /// TopDir
      /// <summary>
      /// TopDir of current imail host.
      /// </summary>
      public String TopDir
      {
        get {return sHostInfo.szTopDir;}
        set {sHostInfo.szTopDir = value;} 
      }// TopDir

      /// ///////////////////////////////////////////
      /// UserDBType
      /// <summary>
      /// Gets and Sets the database type.
      /// </summary>
      public DBTYPES UserDBType
      {
        get 
        {
          // AD is tested first because the AD setting also sets the NT bit. Testing NT first would
          // report AD hosts as NT.
          if((sHostInfo.nFlags & IHE_FLAG_AD) == IHE_FLAG_AD)
          {
            return DBTYPES.AD;
          }
          else if((sHostInfo.nFlags & IHE_FLAG_EXTERNAL) == IHE_FLAG_EXTERNAL)
          {
            return DBTYPES.External;
          }
          else if((sHostInfo.nFlags & IHE_FLAG_NT) == IHE_FLAG_NT)
          {
            return DBTYPES.NT;
          }
          else
          {
            return DBTYPES.IMail;
          }
        }// get
        set 
        {
          // The four cases set mutually exclusive flag combinations. AD is stored as NT|AD (0x50);
          // all other bits of nFlags are kept.
          if(value == DBTYPES.IMail)
          {
            sHostInfo.nFlags &= ~IHE_FLAG_NT;
            sHostInfo.nFlags &= ~IHE_FLAG_EXTERNAL;
            sHostInfo.nFlags &= ~IHE_FLAG_AD;
          }
          if(value == DBTYPES.External)
          {
            sHostInfo.nFlags &= ~IHE_FLAG_NT;
            sHostInfo.nFlags |= IHE_FLAG_EXTERNAL;
            sHostInfo.nFlags &= ~IHE_FLAG_AD;

          }
          if(value == DBTYPES.NT)
          {
            sHostInfo.nFlags |= IHE_FLAG_NT;
            sHostInfo.nFlags &= ~IHE_FLAG_EXTERNAL;
            sHostInfo.nFlags &= ~IHE_FLAG_AD;
          }
          if(value == DBTYPES.AD)
          {
            sHostInfo.nFlags &= ~IHE_FLAG_EXTERNAL;
            sHostInfo.nFlags |= IHE_FLAG_NT;
            sHostInfo.nFlags |= IHE_FLAG_AD;
          }
        }// set
      }// UserDBType

      /// ///////////////////////////////////////////
      /// UserDB
      public String UserDB
      {
        set {sHostInfo.szUserDB = value;}
        get {return sHostInfo.szUserDB;}
      }// UserDB

      /// ///////////////////////////////////////////
      /// NotifyAddress
      public String NotifyAddress
      {
        set {sHostInfo.szNotifyAddress = value;}
        get {return sHostInfo.szNotifyAddress;}
      }// NotifyAddress

      /// ///////////////////////////////////////////
      /// LDAPBind
      public String LDAPBind
      {
        set {sHostInfo.szLDAPBIND = value;}
        get {return sHostInfo.szLDAPBIND;}
      }// LDAPBind

      /// ///////////////////////////////////////////
      /// LDAPPassword
      public String LDAPPassword
      {
        set {sHostInfo.szLDAPPASS = value;}
        get {return sHostInfo.szLDAPPASS;}
      }// LDAPPassword

      /// ///////////////////////////////////////////
      /// LDAPBase
      public String LDAPBase
      {
        set {sHostInfo.szLDAPBASE = value;}
        get {return sHostInfo.szLDAPBASE;}
      }// LDAPBase

      /// ///////////////////////////////////////////
      /// LDAPFolder
      public String LDAPFolder
      {
        set {sHostInfo.szLDAPFOLDER = value;}
        get {return sHostInfo.szLDAPFOLDER;}
      }// LDAPFolder

      /// ///////////////////////////////////////////
      /// NTDomainController
      public String NTDomainController
      {
        set {sHostInfo.szNTDomainController = value;}
        get {return sHostInfo.szNTDomainController;}
      }// NTDomainController

      /// ///////////////////////////////////////////
      /// NTDomainName
      public String NTDomainName
      {
        set {sHostInfo.szNTDomainName = value;}
        get {return sHostInfo.szNTDomainName;}
      }// NTDomainName

      /// ///////////////////////////////////////////
      /// ADNamingContext
      public String ADNamingContext
      {
        set {sHostInfo.szADNamingContext = value;}
        get {return sHostInfo.szADNamingContext;}
      }// ADNamingContext

      /// ///////////////////////////////////////////
      /// NotifyPercent
      public UInt32 NotifyPercent
      {
        set {sHostInfo.dwNotifyPercent = value;}
        get {return sHostInfo.dwNotifyPercent;}
      }// NotifyPercent

      /// ///////////////////////////////////////////
      /// MaxOutboundSize
      public UInt32 MaxOutboundSize
      {
        set {sHostInfo.dwMaxOutboundSize = value;}
        get {return sHostInfo.dwMaxOutboundSize;}
      }// MaxOutboundSize

      /// ///////////////////////////////////////////
      /// SubMailboxFlag
      public UInt32 SubMailboxFlag
      {
        set {sHostInfo.dwSubMailboxFlag = value;}
        get {return sHostInfo.dwSubMailboxFlag;}
      }// SubMailboxFlag

      /// ///////////////////////////////////////////
      /// MaxSize
      public UInt32 MaxSize
      {
        set {sHostInfo.dwMaxSize = value;}
        get {return sHostInfo.dwMaxSize;}
      }// MaxSize

      /// ///////////////////////////////////////////
      /// MaxMsgs
      public UInt32 MaxMsgs
      {
        set {sHostInfo.dwMaxMsgs = value;}
        get {return sHostInfo.dwMaxMsgs;}
      }// MaxMsgs

      /// ///////////////////////////////////////////
      /// MaxSingleMessageSize
      /// <summary>
      /// The maximum size of a single message on the server for this domain.
      /// </summary>
      public UInt32 MaxSingleMessageSize
      {
        set {sHostInfo.dwMaxSingleMsg = value;}
        get {return sHostInfo.dwMaxSingleMsg;}
      }// MaxSingleMessageSize

      /// ///////////////////////////////////////////
      /// DomainFlags
      public Int32 DomainFlags
      {
        set {sHostInfo.nFlags = value;}
        get {return sHostInfo.nFlags;}
      }// DomainFlags

      /// ///////////////////////////////////////////
      /// MaxUsers
      public UInt32 MaxUsers
      {
        set {sHostInfo.dwMaxUsers = value;}
        get {return sHostInfo.dwMaxUsers;}
      }// MaxUsers

      /// ///////////////////////////////////////////
      /// CurUsers
      public UInt32 CurUsers
      {
        set {sHostInfo.dwCurUsers = value;}
        get {return sHostInfo.dwCurUsers;}
      }// CurUsers

      /// ///////////////////////////////////////////
      /// Ex1
      public UInt32 Ex1
      {
        set {sHostInfo.dwEx1 = value;}
        get {return sHostInfo.dwEx1;}
      }// Ex1

      /// ///////////////////////////////////////////
      /// Ex2
      public UInt32 Ex2
      {
        set {sHostInfo.dwEx2 = value;}
        get {return sHostInfo.dwEx2;}
      }// Ex2
      
      /// ///////////////////////////////////////////
      /// PopFrequency
      public UInt32 PopFrequency
      {
        set {sHostInfo.dwPopFrequency = value;}
        get {return sHostInfo.dwPopFrequency;}
      }// PopFrequency

      /// ///////////////////////////////////////////
      /// Encode
      public UInt32 Encode
      {
        set {sHostInfo.dwEncode = value;}
        get {return sHostInfo.dwEncode;}
      }// Encode

      /// ///////////////////////////////////////////
      /// ExternalDLL
      public String ExternalDLL
      {
        set {ExtDll = value;}
        get {return ExtDll;}
      }// ExternalDLL

      /// ///////////////////////////////////////////
      /// ExternalDataSource
      public String ExternalDataSource
      {
        set {ExtDS = value;}
        get {return ExtDS;}
      }// ExternalDataSource

      /// ///////////////////////////////////////////
      /// ExternalTable
      public String ExternalTable
      {
        set {ExtTable = value;}
        get {return ExtTable;}
      }// ExternalTable

      /// ///////////////////////////////////////////
      /// IMEnabled
      public bool IMEnabled
      {
        // The stored flag means "disabled", so a set bit 0x2000 reads as false.
        get {return ((IHE_FLAG_DISABLEIM & sHostInfo.nFlags) == IHE_FLAG_DISABLEIM) ? false : true;}
        set 
        {
          if(value)
            sHostInfo.nFlags &= ~IHE_FLAG_DISABLEIM;
          else
            sHostInfo.nFlags |= IHE_FLAG_DISABLEIM;
        }
      }// IMEnabled

      /// ///////////////////////////////////////////
      /// CalEnabled
      public bool CalEnabled
      {
        get {return (sHostInfo.dwCalEnabled != 0);}
        set {if(value==true) sHostInfo.dwCalEnabled = 1; else sHostInfo.dwCalEnabled = 0;}
      }// CalEnabled
        
      /// ///////////////////////////////////////////
      /// VirusEnabled
      public bool VirusEnabled
      {
        get {return (sHostInfo.dwVirus != 0);}
        set {if(value==true) sHostInfo.dwVirus = 1; else sHostInfo.dwVirus = 0;}
      }// VirusEnabled

      /// ///////////////////////////////////////////
      /// IsVirtual
      public bool IsVirtual
      {
        get 
        {
          // A '$' anywhere in the address marks the host as virtual. This throws if szIPAddr is
          // null.
          if(sHostInfo.szIPAddr.IndexOf('$') >= 0)
            return true;

          return false;
        }
      }// IsVirtual

      /// ///////////////////////////////////////////
      /// PeerList
      public string [] PeerList
      {
        get {return strPeerList;}
        set {strPeerList = value;}
      }// PeerList

      /// ///////////////////////////////////////////
      /// DefaultWebComposeIn
      /// <summary>
      /// IHE_WC_IN_TITLES|IHE_WC_IN_STYLE|IHE_WC_IN_HTML
      /// </summary>
      public UInt32 DefaultWebComposeIn
      {
        get {return sHostInfo.dwDefaultWebComposeIn;}
        set {sHostInfo.dwDefaultWebComposeIn = value;}
      }// DefaultWebComposeIn

      /// ///////////////////////////////////////////
      /// DefaultWebComposeSytle
      /// <summary>
      /// IHE_WC_STYLE_PLAIN|IHE_WC_STYLE_RICH
      /// </summary>
      public UInt32 DefaultWebComposeSytle
      {
        get {return sHostInfo.dwDefaultWebComposeSytle ;}
        set {sHostInfo.dwDefaultWebComposeSytle  = value;}
      }// DefaultWebComposeSytle

      /// ///////////////////////////////////////////
      /// DefaultWebDeleteOptions
      /// <summary>
      /// IHE_WC_DELOP_INDI|IHE_WC_DELOP_BUL|IHE_WC_DELOP_ALL
      /// </summary>
      public UInt32 DefaultWebDeleteOptions
      {
        get {return sHostInfo.dwDefaultWebDeleteOption ;}
        set {sHostInfo.dwDefaultWebDeleteOption  = value;}
      }// DefaultWebDeleteOptions

      /// ///////////////////////////////////////////
      /// DefaultWebShowPreview
      /// <summary>
      /// IHE_WC_SP_SHOW|IHE_WC_SP_HIDE
      /// </summary>
      public bool DefaultWebShowPreview
      {
        // These getters compare to exactly 1, so any other nonzero stored value reads as false.
        get {return (sHostInfo.dwDefaultWebShowPreview == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebShowPreview = 1; 
          else 
            sHostInfo.dwDefaultWebShowPreview = 0;
        }
      }// DefaultWebShowPreview

      /// ///////////////////////////////////////////
      /// DefaultWebIncludeOrigForward
      /// <summary>
      /// IHE_WC_OF_INCLUDE|IHE_WC_OF_NOINCL
      /// </summary>
      public bool DefaultWebIncludeOrigForward
      {
        get {return (sHostInfo.dwDefaultWebIncludeOrigForward == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebIncludeOrigForward = 1;
          else 
            sHostInfo.dwDefaultWebIncludeOrigForward = 0;
        }
      }// DefaultWebIncludeOrigForward

      /// ///////////////////////////////////////////
      /// DefaultWebIncludeAttachment
      /// <summary>
      /// IHE_WC_OF_INCLUDE|IHE_WC_OF_NOINCL
      /// </summary>
      public bool DefaultWebIncludeAttachment
      {
        get {return (sHostInfo.dwDefaultWebIncludeAttachment == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebIncludeAttachment = 1;
          else 
            sHostInfo.dwDefaultWebIncludeAttachment = 0;
        }
      }// DefaultWebIncludeAttachment

      /// ///////////////////////////////////////////
      /// DefaultWebIncludeOriginalReply
      /// <summary>
      /// IHE_WC_OR_INCLUDE|IHE_WC_OR_NOINCL
      /// </summary>
      public bool DefaultWebIncludeOriginalReply
      {
        get {return (sHostInfo.dwDefaultWebIncludeOriginalReply == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebIncludeOriginalReply = 1;
          else 
            sHostInfo.dwDefaultWebIncludeOriginalReply = 0;
        }
      }// DefaultWebIncludeOriginalReply

      /// ///////////////////////////////////////////
      /// DefaultWebSaveToSent
      /// <summary>
      /// IHE_WC_OTHER_SAVE_SENT
      /// </summary>
      public bool DefaultWebSaveToSent
      {
        get {return (sHostInfo.dwDefaultWebSaveToSent == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebSaveToSent = 1;
          else 
            sHostInfo.dwDefaultWebSaveToSent = 0;
        }
      }// DefaultWebSaveToSent

      /// ///////////////////////////////////////////
      /// DefaultWebAddRecipsAsContacts
      /// <summary>
      /// IHE_WC_OTHER_REC_CONTACTS
      /// </summary>
      public bool DefaultWebAddRecipsAsContacts
      {
        get {return (sHostInfo.dwDefaultWebAddRecipsAsContacts == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebAddRecipsAsContacts = 1;
          else 
            sHostInfo.dwDefaultWebAddRecipsAsContacts = 0;
        }
      }// DefaultWebAddRecipsAsContacts

      /// ///////////////////////////////////////////
      /// DefaultWebEnableAutoSuggest
      /// <summary>
      /// IHE_WC_OTHER_AUTOSUG_ENABLE
      /// </summary>
      public bool DefaultWebEnableAutoSuggest
      {
        get {return (sHostInfo.dwDefaultWebEnableAutoSuggest == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebEnableAutoSuggest = 1;
          else 
            sHostInfo.dwDefaultWebEnableAutoSuggest = 0;
        }
      }// DefaultWebEnableAutoSuggest

      /// ///////////////////////////////////////////
      /// DefaultWebEnableUsagebar
      /// <summary>
      /// IHE_WC_OTHER_USAGEBAR
      /// </summary>
      public bool DefaultWebEnableUsagebar
      {
        get {return (sHostInfo.dwDefaultWebEnableUsagebar == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebEnableUsagebar = 1;
          else 
            sHostInfo.dwDefaultWebEnableUsagebar = 0;
        }
      }// DefaultWebEnableUsagebar

      /// ///////////////////////////////////////////
      /// DefaultWebConfirmBeforeDelete
      /// <summary>
      /// IHE_WC_OTHER_CONFIRM_DEL
      /// </summary>
      public bool DefaultWebConfirmBeforeDelete
      {
        get {return (sHostInfo.dwDefaultWebConfirmBeforeDelete == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwDefaultWebConfirmBeforeDelete = 1;
          else 
            sHostInfo.dwDefaultWebConfirmBeforeDelete = 0;
        }
      }// DefaultWebConfirmBeforeDelete

      /// ///////////////////////////////////////////
      /// DefaultWebMessageCharset
      public string DefaultWebMessageCharset
      {
        get {return sHostInfo.szDefaultWebMessageCharset;}
        set {sHostInfo.szDefaultWebMessageCharset = value;}
      }// DefaultWebMessageCharset
      
      /// ///////////////////////////////////////////
      /// AllowWebUserSetForward
      /// <summary>
      /// IHE_WC_WU_ALLOW_FORWARD
      /// </summary>
      public bool AllowWebUserSetForward
      {
        get {return (sHostInfo.dwWebUserSetForward == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwWebUserSetForward = 1;
          else 
            sHostInfo.dwWebUserSetForward = 0;
        }
      }// AllowWebUserSetForward

      /// ///////////////////////////////////////////
      /// AllowWebUserSetDeleteOptions
      /// <summary>
      /// IHE_WC_WU_DEL_OPTION
      /// </summary>
      public bool AllowWebUserSetDeleteOptions
      {
        get {return (sHostInfo.dwWebUserSetDeleteOptions == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwWebUserSetDeleteOptions = 1;
          else 
            sHostInfo.dwWebUserSetDeleteOptions = 0;
        }
      }// AllowWebUserSetDeleteOptions

      /// ///////////////////////////////////////////
      /// AllowWebUserSetVacation
      /// <summary>
      /// IHE_WC_WU_VACA_RESP
      /// </summary>
      public bool AllowWebUserSetVacation
      {
        get {return (sHostInfo.dwWebUserSetVacation == 1);}
        set 
        {
          if ( value)
            sHostInfo.dwWebUserSetVacation = 1;
          else 
            sHostInfo.dwWebUserSetVacation = 0;
        }
      }// AllowWebUserSetVacation

      /// ///////////////////////////////////////////
      /// AllowWebUserSetAutoResponder
      /// <summary>
      /// IHE_WC_WU_ALLOW_AUTO_RESP
      /// </summary>
      public bool AllowWebUserSetAutoResponder
      {
        get {return (sHostInfo.dwWebUserSetAutoResp == 1); }
        set 
        {
          if ( value)
            sHostInfo.dwWebUserSetAutoResp = 1;
          else 
            sHostInfo.dwWebUserSetAutoResp = 0;
        }
      }// AllowWebUserSetAutoResponder

      /// ///////////////////////////////////////////
      /// CompareTo
      /// <summary>
      /// Inherited from IComparable.
      /// </summary>
      /// <param name="obj">
      /// Another domain object of the same type for comparison.
      /// </param>
      /// <returns>
      /// The result of the string comparison of the host names.
      /// </returns>
      public Int32 CompareTo(Object obj)
      {
        // Throws InvalidCastException for anything but DomainData. Ordering is by host name,
        // ignoring case.
        DomainData dom = (DomainData)obj;

        return String.Compare(this.sHostInfo.szHostName, dom.HostName, true);
      }// CompareTo
    }// CLASS

    /// ///////////////////////////////////////////
    /// MbxUtility
    /// <summary>
    /// Utility functions to move and rename mailboxes.
    /// </summary>
    public class MbxUtility : System.MarshalByRefObject
    {
      /// <summary>
      /// Specialized functions exported from
      /// mailbox.dll.  We use this directly for performance
      /// reasons.
      /// </summary>
      [DllImport("mailbox.dll")]
      private static extern Int32 MbxMoveMessages(string strFrom, 
                                                    string strTo,
                                                    System.Text.StringBuilder MsgList,
                                                    bool bByUIDL,
                                                    bool bDelete);

      public MbxUtility()
      {
      }

      [DllImport("mailbox.dll")]
      private static extern Int32 MoveAllMbxMessages(string strFrom, 
        string strTo,
        bool bDelete);

      /// ///////////////////////////////////////////
      /// MoveMessages
      /// <summary>
      /// Move messages from one .mbx to another.  MsgIDs is a 
      /// uint array of the detail number of the messages.
      /// </summary>
      /// <param name="MsgIDs">
      /// Array of message numbers.  This is a "detail number", not a
      /// UIDL.
      /// </param>
      /// <param name="FromPath">
      /// Mailbox Directory of the mbx to move messages from.
      /// This can be a relative directory from the IMail Top Dir.
      /// </param>
      /// <param name="ToPath">
      /// Mailbox to move the message to.  THis can be a relative
      /// directory from the IMail Top Dir.
      /// </param>
      /// <param name="bByUIDL">
      /// If this is set to true, the MsgIDs are interpreted as UIDLs
      /// and not detail numbers.
      /// </param>
      /// <param name="bDelete">
      /// If set to true, the messages will be deleted.
      /// </param>
      /// <returns>
      /// true/false on success.
      /// </returns>
      public static bool MoveMessages(  ref uint [] MsgIDs,
                                        string FromPath,
                                        string ToPath,
                                        bool bByUIDL,
                                        bool bDelete)
      {
        bool ret = false;

        // Build up the MsgList String
        System.Text.StringBuilder MsgList = new System.Text.StringBuilder();
        int nID;

        // Builds a "#|#|#|" list with a trailing '|'. Values above Int32.MaxValue become negative
        // after the cast, so 4294967295 is written as -1.
        foreach(uint uiID in MsgIDs)
        {
          // Convert uint to int since that is how they are representated.
          nID = (int)uiID;

          MsgList.Append(nID);
          MsgList.Append("|");
        }

        // Call Lib
        int nResult = MbxMoveMessages(  FromPath, 
                                          ToPath, 
                                          MsgList, 
                                          bByUIDL, 
                                          bDelete);
        // Only a positive native result counts as success. Zero and negative values return false.
        if(nResult > 0)
          ret = true;

        return ret;
      }// MoveMessages

      /// ///////////////////////////////////////////
      /// MoveMessages
      /// <summary>
      /// Move messages from one .mbx to another.  MsgIDs is a 
      /// uint array of the detail number of the messages.  This overloaded
      /// version uses a string that is of the form "#|#|#" as the input param
      /// for MsgIDs.
      /// </summary>
      /// <param name="MsgIDs">
      /// String of message numbers.  This is a "detail number", not a
      /// UIDL.
      /// </param>
      /// <param name="FromPath">
      /// Mailbox Directory of the mbx to move messages from.
      /// This can be a relative directory from the IMail Top Dir.
      /// </param>
      /// <param name="ToPath">
      /// Mailbox to move the message to.  THis can be a relative
      /// directory from the IMail Top Dir.
      /// </param>
      /// <param name="bByUIDL">
      /// If this is set to true, the MsgIDs are interpreted as UIDLs
      /// and not detail numbers.
      /// </param>
      /// <param name="bDelete">
      /// If set to true, the messages will be deleted.
      /// </param>
      /// <returns>
      /// true/false on success.
      /// </returns>
      public static bool MoveMessages(  string MsgIDs,
                                        string FromPath,
                                        string ToPath,
                                        bool bByUIDL,
                                        bool bDelete)
      {
        System.Text.StringBuilder MsgList;

        // The string is passed through unchanged, so it must already be in the '|' separated form.
        MsgList = new System.Text.StringBuilder(MsgIDs);

        return (MbxMoveMessages(FromPath,
          ToPath,
          MsgList,
          bByUIDL,
          bDelete) > 0);
      }// MoveMessages

      /// ///////////////////////////////////////////
      /// MoveAllMessages
      /// <summary>
      /// Move all messages from one .mbx to another.
      /// </summary>
      /// <param name="strFrom">
      /// Mailbox Directory of the mbx to move messages from.
      /// This can be a relative directory from the IMail Top Dir.
      /// </param>
      /// <param name="strTo">
      /// Mailbox to move the message to.  THis can be a relative
      /// directory from the IMail Top Dir.
      /// </param>
      /// <param name="bDelete">
      /// If set to true, the messages will be deleted.
      /// </param>
      /// <returns>
      /// true/false
      /// </returns>
      public static bool MoveAllMessages(  string strFrom,
        string strTo,
        bool bDelete)
      {
        bool ret = false;

        if(MoveAllMbxMessages(strFrom,  strTo, bDelete) > 0)
          ret = true;

        return ret;
      }// MoveAllMessages


    }// CLASS
  }// NAMESPACE
