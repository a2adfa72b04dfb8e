  /*
   * Keeps one domain's premium filter on/off flag, reading it from and writing it to a domain
   * registry key passed in by reference. A constructor given a domain name loads at once, and
   * loading also requires a non-empty TopDir value in that key. After a save, any listener is
   * woken through a named event.
   */
  using System;

  using Microsoft.Win32;

  namespace IMailAPI_NET
  {
    public class IMailPremiumFilter : IMailAntiSpamFilterBase
    {
      #region Constructors
      public IMailPremiumFilter()
        : base("Premium")
      {}

      public IMailPremiumFilter(String strDomainName)
        : base("Premium", strDomainName)
      {
        this.Load();
      }
      #endregion Constructors
      
      #region Properties
      public bool Enable 
      {
        get { return m_bEnable; }
        set { m_bEnable = value; }
      }
      #endregion Properties

      #region Virtual Methods
      public override bool Load(ref RegistryKey domainKey)
      {
        if(domainKey == null)
        {
          throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
        }

        try
        {
          // A missing value reads as true. Save stores the bool as the text True or False, which
          // Convert.ToBoolean parses back; a numeric value counts as true when nonzero.
          m_bEnable = Convert.ToBoolean(domainKey.GetValue("Premium_Enable", true));
        }
        catch(Exception)
        {
          // The caller's key is closed before the rethrow, so it must not be used after this
          // error.
          if(domainKey != null)
            domainKey.Close();

          throw;
        }

        string strTopDir = String.Empty;

        try
        {
          strTopDir = domainKey.GetValue("TopDir",String.Empty).ToString(); 
        }
        catch(Exception)
        {
          strTopDir = String.Empty;
        }

        // A missing or unreadable TopDir ends up empty here and fails the load with NoTopDir.
        if(strTopDir.Length == 0)
        {
          throw new IMailAppException(ErrorCode.NoTopDir);
        }

        return true;
      }
      
      public override bool OnSuccessfulLoad()
      {
        this.Init();

        return base.OnSuccessfulLoad ();
      }

      public override bool Save(ref RegistryKey domainKey)
      {
        if(domainKey == null)
        {
          throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
        }

        try
        {
          domainKey.SetValue("Premium_Enable", this.m_bEnable);
        }
        catch(Exception ex)
        {
          domainKey.Close();

          throw ex;
        }

        return true;
      }

      public override bool OnSuccessfulSave()
      {
        System.Threading.EventWaitHandle objEventWaitHandle = null;

        try
        {
          // The event name is cf- plus the lower-cased domain name, e.g. cf-example.com for
          // Example.com. If no process has created that event, OpenExisting throws, nothing is
          // signalled, and the save still reports success.
          String szSignalName = "cf-" + this.m_strDomainName.ToLower();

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

      #endregion Virtual Methods

      #region Methods      
      protected bool Init()
      {
        return true;
      }

      #endregion Methods      

      #region Member Variables
      protected bool m_bEnable = true;
      #endregion Member Variables

    } // CLASS
  } // NAMESPACE
