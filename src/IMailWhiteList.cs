  /*
   * Holds a domain's three whitelist switches, CF-only, apply anti-spam and apply attachment
   * blocking, each defaulting to true, and moves them between these fields and a domain registry
   * key passed in by reference. A constructor given a domain name loads at once. The trusted
   * address and trusted IP collections are built anew for the domain name on every property read,
   * and a successful save signals a named event.
   */
  using System;

  using Microsoft.Win32;

  namespace IMailAPI_NET
  {
    public class IMailWhiteList : IMailAntiSpamBase
    {
      #region Constructors

      public IMailWhiteList() : base()
      {}

      public IMailWhiteList(String strDomainName) : base (strDomainName)
      {
        this.Load();
      }

      #endregion Constructors

      #region Properties

      public bool AntiSpam
      {
        get { return m_bAntiSpam; }
        set { m_bAntiSpam = value; }
      }

      public bool AttachmentBlocking
      {
        get { return m_bAttachmentBlocking; }
        set { m_bAttachmentBlocking = value; }
      }

      public bool CFOnly
      {
        get { return m_bCFOnly; }
        set { m_bCFOnly = value; }
      }

      public IMailTrustedAddrCollection TrustedAddresses
      {
        get
        {
          return new IMailTrustedAddrCollection(m_strDomainName);
        }
      }

      public IMailTrustedIPAddrCollection TrustedIPAddresses
      {
        get
        {
          return new IMailTrustedIPAddrCollection(m_strDomainName);
        }
      }

      #endregion Properties

      #region Virtual Overrides
      public override bool Load(ref RegistryKey domainKey)
      {
        if(domainKey == null)
        {
          throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
        }

        try
        {
          // CF_Only is the older name of this setting, and the default -1 marks it as absent. The
          // cast expects a DWORD, so a value of another type throws and ends in the catch below.
          int nOldCFOnly = (int)domainKey.GetValue("CF_Only", -1);

          if(nOldCFOnly == -1)
          {
            // With no old value, WL_CFOnly is read instead, defaulting to 1 (true); any nonzero
            // DWORD counts as true.
            m_bCFOnly = Convert.ToBoolean(domainKey.GetValue("WL_CFOnly", 1));
          }
          else
          {
            // migrate the old value to the new name
            m_bCFOnly = Convert.ToBoolean(nOldCFOnly);
            // The key given here is read-only, so the move goes through a writable one.
            using (RegistryKey rwKey = Registry.LocalMachine.OpenSubKey(@"Software\Priveren\IMail\Domains\" + m_strDomainName, true))
            {
              // The old value is removed and the flag is rewritten under the new name as a DWORD,
              // e.g. CF_Only=0 becomes WL_CFOnly=0. If the writable key cannot be opened or either
              // call fails, the catch sets CF-only back to true.
              rwKey.DeleteValue("CF_Only");
              rwKey.SetValue("WL_CFOnly", m_bCFOnly, RegistryValueKind.DWord);
            }
          }
        }
        catch(Exception)
        {
          // fall back to the default on an error
          m_bCFOnly = true;
        }

        try
        {
          m_bAntiSpam = Convert.ToBoolean(domainKey.GetValue("WL_ApplyAS", 1));
        }
        catch(Exception)
        {
          // fall back to the default on an error
          m_bAntiSpam = true;
        }

        try
        {
          m_bAttachmentBlocking = Convert.ToBoolean(domainKey.GetValue("WL_ApplyAB", 1));
        }
        catch(Exception)
        {
          // fall back to the default on an error
          m_bAttachmentBlocking = true;
        }

        return true;
      }

      public override bool Save(ref RegistryKey domainKey)
      {
        if(domainKey == null)
        {
          throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
        }

        try
        {
          // The flags are written as the ints 1 or 0, so they are stored as DWORDs, the same kind
          // Load reads and the migration writes.
          domainKey.SetValue("WL_CFOnly", this.m_bCFOnly ? 1 : 0);
          domainKey.SetValue("WL_ApplyAS", this.m_bAntiSpam ? 1 : 0);
          domainKey.SetValue("WL_ApplyAB", this.m_bAttachmentBlocking ? 1 : 0);
        }
        catch(Exception ex)
        {
          throw ex;
        }

        return true;
      }

      public override bool OnSuccessfulSave()
      {
        System.Threading.EventWaitHandle objEventWaitHandle = null;

        try
        {
          // The event name is wl- plus the lower-cased domain name. If no process has created it,
          // the failure is ignored and the save still returns true.
          String szSignalName = "wl-" + this.m_strDomainName.ToLower();

          objEventWaitHandle = System.Threading.EventWaitHandle.OpenExisting(szSignalName);

          // Set the event.
          objEventWaitHandle.Set();
        }
        catch(Exception)
        {
        }

        // Close the event handle.
        if(objEventWaitHandle != null)
        {
          objEventWaitHandle.Close();
        }

        return true;
      }
      #endregion Virtual Overrides

      #region Member Variables

      protected bool m_bCFOnly = true;
      protected bool m_bAntiSpam = true;
      protected bool m_bAttachmentBlocking = true;

      #endregion Member Variables

    }// CLASS
  }// NAMESPACE
