/*
 * Keeps one domain's content-filter switch and reads and writes it as the CF_ForAuthUsers registry
 * value. The constructor calls the inherited parameterless Load at once, so a new instance shows
 * the stored value. After a save, OnSuccessfulSave signals the domain's named cf- event.
 */
using System;
using Microsoft.Win32;
using System.Threading;

namespace IMailAPI_NET
{
  /// <summary>
  /// Derived from the IMailAntiSpamBase to implement content filter.
  /// </summary>
  public class IMailContentFilter : IMailAntiSpamBase
  {
    #region Member data

    protected bool m_bEnable = true;

    #endregion

    #region Constructors

    public IMailContentFilter (string strDomainName)
    {
      m_strDomainName = strDomainName;
      this.Load();
    }

    #endregion

    #region Properties

    public bool Enabled
    {
      get
      {
        return m_bEnable;
      }

      set
      {
        m_bEnable = value;
      }
    }

    #endregion

    #region Public functions

    public override bool Load(ref RegistryKey domainKey)
    {
      if (domainKey == null)
      {
        throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
      }

      try
      {
        // A missing value reads as 0, which gives false, and a nonzero DWORD gives true. A value
        // that cannot convert, such as a string other than True or False, lands in the catch and
        // enables the filter.
        m_bEnable = Convert.ToBoolean ( domainKey.GetValue ( "CF_ForAuthUsers", 0 ) );
      }
      catch (Exception)
      {
        m_bEnable = true;
      }

      return true;
    }

    public override bool Save(ref RegistryKey domainKey)
    {
      if (domainKey == null)
      {
        throw new IMailAppException(ErrorCode.OpenDomainRegKeyErr);
      }

      try
      {
        domainKey.SetValue ( "CF_ForAuthUsers", m_bEnable, RegistryValueKind.DWord );
      }
      catch (Exception oException)
      {
        throw oException;
      }

      return true;
    }

    public override bool OnSuccessfulSave ()
    {
      EventWaitHandle domainEvent = null;

      try
      {
        String strDomainEvent = "cf-" + m_strDomainName.ToLower();

        // OpenExisting throws when no process has created the event; that, like any failure here,
        // is swallowed and true is still returned. IMailStatisticalFilter signals the same event
        // name.
        domainEvent = EventWaitHandle.OpenExisting ( strDomainEvent );
        domainEvent.Set ();
      }
      catch ( Exception ) { }

      if (domainEvent != null)
      {
        domainEvent.Close();
      }
      return true;
    }

    #endregion
  }
}
