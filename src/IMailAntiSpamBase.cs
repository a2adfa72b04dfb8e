using System;
using Microsoft.Win32;
using System.Threading;

namespace IMailAPI_NET
{
  /// <summary>
  /// Base class for anti-spam classes. Classes deriving directly from
  /// this class can only be used as User Domain anti-spam because the
  /// functions do not handle anti-spam inheritance logic.
  /// </summary>
  public abstract class IMailAntiSpamBase : MarshalByRefObject
  {
    protected string m_strDomainName;

    public abstract bool Load(ref RegistryKey domainKey);
    public abstract bool Save(ref RegistryKey domainKey);
    public abstract bool OnSuccessfulSave();

    public IMailAntiSpamBase ()
    {
      m_strDomainName = string.Empty;
    }

    public IMailAntiSpamBase (string strDomainName)
    {
      m_strDomainName = strDomainName;
    }

    /// <summary>
    /// Sets the domain for which this instance of anti-spam is associated.
    /// </summary>
    /// <value>Name of domain this instance is associated.</value>
    public string DomainName
    {
      set
      {
        m_strDomainName = value;
      }
    }

    /// <summary>
    /// Loads the anti-spam settings from registry.
    /// </summary>
    /// <returns>
    /// True on success, false otherwise.
    /// </returns>
    public bool Load()
    {
      // Error 1: an empty domain name is rejected because these settings exist only per domain.
      if (m_strDomainName.Length == 0)
      {
        throw new IMailAppException(ErrorCode.NoDomainInContext);
      }

      RegistryKey domainKey = null;

      try
      {
        string domainStr = @"Software\Priveren\IMail\Domains\" + m_strDomainName;

        // Opened read-only. A missing domain key yields null, which the derived Load rejects with
        // error 2.
        domainKey = Registry.LocalMachine.OpenSubKey(domainStr);
        Load(ref domainKey);
      }
      catch
      {
        throw;
      }
      finally
      {
        if (domainKey != null)
        {
          domainKey.Close();
        }
      }

      return true;
    }

    /// <summary>
    /// Saves the anti-spam settings to registry.
    /// </summary>
    /// <returns>
    /// True on success, false otherwise.
    /// </returns>
    public bool Save()
    {
      if (m_strDomainName.Length == 0)
      {
        throw new IMailAppException(ErrorCode.NoDomainInContext);
      }

      RegistryKey domainKey = null;

      try
      {
        string domainStr = @"Software\Priveren\IMail\Domains\" + m_strDomainName;

        // Opened writable because the derived Save writes values into it.
        domainKey = Registry.LocalMachine.OpenSubKey(domainStr, true);
        Save(ref domainKey);
      }
      catch
      {
        throw;
      }
      finally
      {
        if (domainKey != null)
        {
          domainKey.Close();
        }
      }

      // Runs only if the derived Save did not throw, so listeners are signalled after the value is
      // written.
      return OnSuccessfulSave();
    }

  } // class
}
