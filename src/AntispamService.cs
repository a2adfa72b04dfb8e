/*
 * Loads and saves an anti-spam service's settings, kept as attributes in a configuration.xml found
 * through a top-directory value in the registry. Load finds the file, reads the service's element
 * and its first UpdateEngine child into the protected fields, then upgrades the file if its
 * ConfigVer is below CURRENT_VER. The public properties read and write those fields, and Save
 * writes them back onto the same element and child. Load must run before Save, because Load alone
 * sets the file path. Two logging flags map onto three log-level attributes in both directions,
 * and the upgrade rewrites the file on disk before stamping it with the new version.
 */
#region Using directives

using System;
using System.Text;
using System.ServiceProcess;
using System.Xml;
using System.IO;

#endregion

namespace IMailAPI_NET
{
  /// <summary>
  /// Used to encompas the Antispam NT Service.
  /// </summary>
  public class AntispamService : ServiceBase
  {
    /// <summary>
    /// Load runs the upgrade when the file's ConfigVer is below this value, and the upgrade stamps
    /// ConfigVer with the same value as text, so an upgraded file no longer triggers it on the next
    /// load.
    /// </summary>
    private const double  CURRENT_VER = 9.21;
    
    protected string      m_strProxyName = String.Empty;
    protected string      m_strPrioritySpeedBalanceMemory = "Balance";
    protected string      m_strConfig = String.Empty;
    protected bool        m_bEnableLogging = true;
    protected bool        m_bEnableVerboseLogging = true;
    protected bool        m_bEnableSubjectHeaderCheck = true;
    protected bool        m_bEnableFromToHeaderCheck = true;
    protected bool        m_bEnableTelemetry = false;
    protected int         m_lIntervalFullDays = 1;
    protected int         m_lIntervalDiffMinutes = 10;
    protected string      m_strID = "";
    protected int         m_clType = 0;
    protected int         m_lProxyPort = 0;

    /// <summary>
    /// Stays 0.0 when the root has no ConfigVer attribute or its text does not parse as a double,
    /// which makes Load run the upgrade.
    /// </summary>
    private double        m_dConfigVer = 0.0;

    protected override void Load()
    {
      // Points the inherited controller at the named Windows service before any settings are read.
      myController = new ServiceController("StarEngineService");

      Microsoft.Win32.RegistryKey iKey = null;

      try
      {
        iKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( @"Software\Priveren\IMail\Global" );
      }
      catch( Exception ex )
      {
        throw ex;
      }

      string strTopDir = String.Empty;
      // If the registry key is missing, OpenSubKey returns null and GetValue throws here; the
      // catch turns that into an empty directory, which ends in AppNotInstalled below.
      try
      {
        strTopDir = iKey.GetValue( "topdir", String.Empty ).ToString();
      }
      catch( Exception )
      {
        strTopDir = String.Empty;
      }
      if ( iKey != null )
        iKey.Close();

      if ( strTopDir.Length == 0 )
      {
        throw new IMailAppException( (int) IMailAppException.Errors.AppNotInstalled );
      }

      m_strConfig = strTopDir + @"\configuration.xml";

      // Loading comes first so that the upgrade, which adds missing attributes from the current
      // field values, writes the values just read rather than the field defaults.
      _LoadPremiumFilterInfo();

      if ( m_dConfigVer < CURRENT_VER )
      {
        UpgradeTo921();
      }
    }

    public override void Save()
    {
      _SavePremiumFilterInfo();
    }

    ///<summary>
    ///  The property designed to get or set the Sender's ID.
    ///  The Sender's ID is used in conjunction with <see cref="PrioritySpeedBalanceMemory"/> and
    ///  represents who is presenting the data to the mailbot.
    ///</summary>
    public string ID
    {
      get
      {
        return m_strID;
      }
      set
      {
        m_strID = value;
      }
    }

    /// <summary>
    /// Encapulates both the proxy name and port. FULLY qualified name.
    /// name:port
    /// </summary>
    public string ProxyNamePort
    {
        // With no proxy configured this returns ":0", and feeding that back to the setter returns
        // false after setting the name to empty.
        get { return m_strProxyName + ":" + m_lProxyPort; }
        set { _GetNameAndPort( value, ref m_strProxyName, ref m_lProxyPort ); }
    }

    /// <summary>
    /// Proxy name to be used when FTP get or posting (autorespond info)
    /// </summary>
    public string ProxyName
    {
        get { return m_strProxyName; }
        set { m_strProxyName = value; }
    }

    /// <summary>
    /// Proxy port to be used when FTP get or posting (autorespond info)
    /// </summary>
    public int ProxyPort
    {
        get { return m_lProxyPort; }
        set { m_lProxyPort = value; }
    }


    /// <summary>
    /// Full update frequency, given in days
    /// </summary>
    public int IntervalFullDays
    {
      get
      {
        return m_lIntervalFullDays;
      }
      set
      {
        // Only 0 through 7 are kept, and other values are ignored without an error; the loader
        // assigns the file's value directly, so a stored 30 is kept.
        if ( value > -1 && value < 8 )
        {
          m_lIntervalFullDays = value;
        }
      }
    }

    /// <summary>
    /// Differencial update frequency, given in minutes
    /// </summary>
    public int IntervalDiffMinutes
    {
      get
      {
        return m_lIntervalDiffMinutes;
      }
      set
      {
        // Only 0 through 60 are kept, and out-of-range values leave the old setting in place.
        if ( value > -1 && value < 61 )
        {
          m_lIntervalDiffMinutes = value;
        }
      }
    }

    ///<summary>
    ///  The property designed to get or set the Sender's priority.
    ///  There are three options: Speed (fastest), Balance (default), and Memory (use the least amoung of system memory)
    ///  This property is used in conjunction with the ID to determine the boundaries for a given Sender and how the mailbot
    ///  should act on the data when recived. Typically, this setting will be Speed, Balance, or Memory.
    ///</summary>
    public string PrioritySpeedBalanceMemory
    {
      get
      {
        return m_strPrioritySpeedBalanceMemory;
      }
      set
      {
        // No check against Speed, Balance or Memory; any text is stored and written back as it is.
        m_strPrioritySpeedBalanceMemory = value;
      }
    }

    public bool EnableLogging
    {
      get
      {
        return m_bEnableLogging;
      }
      set
      {
        m_bEnableLogging = value;
      }
    }
    
    public bool EnableVerboseLogging
    {
      get
      {
        return m_bEnableVerboseLogging;
      }
      set
      {
        m_bEnableVerboseLogging = value;
      }
    }

    public bool EnableSubjectHeaderCheck
    {
      get
      {
        return m_bEnableSubjectHeaderCheck;
      }
      set
      {
        m_bEnableSubjectHeaderCheck = value;
      }
    }

    public bool EnableFromToHeaderCheck
    {
      get
      {
        return m_bEnableFromToHeaderCheck;
      }
      set
      {
        m_bEnableFromToHeaderCheck = value;
      }
    }

    /// <summary>
    /// If this setting is enabled, detection stats will be sent by the Antispam component as an aid to improve future releases.
    /// </summary>
    public bool EnableTelemetry
    {
      get
      {
        return m_bEnableTelemetry;
      }
      set
      {
        m_bEnableTelemetry = value;
      }
    }

    private int _ParseImageType( string strType )
    {
      // Matching ignores case, so "IMAGE/GIF" maps to the GIF type; any other content type,
      // including null, gives -1.
      if ( String.Compare( strType, "image/gif", true ) == 0 )
        return (int)enImageType.kGIFType;
      if ( String.Compare( strType, "image/jpg", true ) == 0 )
        return (int)enImageType.kJPGType;
      if ( String.Compare( strType, "image/jpeg", true ) == 0 )
        return (int)enImageType.kJPEGType;

      return -1;
    }

    /// <summary>
    /// Procedure pulls info from StarEngine's section in configuration.xml
    /// </summary>
    private bool _LoadPremiumFilterInfo()
    {
      // The path is set only by Load, so calling this first throws ConfigMissing.
      if ( m_strConfig.Length == 0 )
      {
        throw new IMailAppException( (int)IMailAppException.Errors.ConfigMissing );
      }

      try
      {
        XmlDocument xd = new XmlDocument();
        try
        {
          xd.Load( m_strConfig );
        }
        catch ( Exception ex )
        {
          // The file is recognised as needing an upgrade only by this text in the parser's
          // exception message; any other load failure is rethrown and then turned into
          // ServiceSettingsFail by the outer catch.
          if( ex.Message.Contains( "typeSizeLimit" ) )
          {
            UpgradeTo921();
          }
          else
          {
            throw ex;
          }

          // Reloads the rewritten file; if this load also fails, the outer catch reports
          // ServiceSettingsFail.
          xd.Load( m_strConfig );
        }

        XmlNode attNode = xd.DocumentElement.Attributes.GetNamedItem( "ConfigVer" );
        if ( attNode != null )
        {
          double curVer = 0.0;
          if ( Double.TryParse( attNode.Value, out curVer ) )
          {
            m_dConfigVer = curVer;
          }
        }

        // unique to services
        XmlNode config = xd.DocumentElement.SelectSingleNode(@"StarEngine");

        if ( config != null )
        {
          bool bLogError = true;
          bool bLogWarning = true;
          bool bLogInformation = false;
          attNode = config.Attributes.GetNamedItem( "bLogError" );
          if ( attNode != null )
          {
            // Only a first character of lower-case 't' counts as true, so "True" reads as false,
            // and an empty value throws, which ends in ServiceSettingsFail.
            bLogError = ( attNode.Value[0] == 't' );
          }
          attNode = config.Attributes.GetNamedItem( "bLogWarning" );
          if ( attNode != null )
          {
            bLogWarning = ( attNode.Value[0] == 't' );
          }
          attNode = config.Attributes.GetNamedItem( "bLogInformation" );
          if ( attNode != null )
          {
            bLogInformation = ( attNode.Value[0] == 't' );
          }

          // Logging is on only when both error and warning logging are on, and verbose logging
          // follows bLogInformation only then. For example, error=true, warning=false and
          // information=true give logging off and verbose off.
          if( bLogError && bLogWarning )
          {
            m_bEnableLogging = true;
            m_bEnableVerboseLogging = bLogInformation ? true : false;
          }
          else
          {
            m_bEnableLogging = false;
            m_bEnableVerboseLogging = false;
          }

          attNode = config.Attributes.GetNamedItem( "bEnableSubjectHeaderCheck" );
          if ( attNode != null )
          {
            m_bEnableSubjectHeaderCheck = ( attNode.Value[0] == 't' );
          }

          attNode = config.Attributes.GetNamedItem( "bEnableFromToHeaderCheck" );
          if ( attNode != null )
          {
            m_bEnableFromToHeaderCheck = ( attNode.Value[0] == 't' );
          }

          attNode = config.Attributes.GetNamedItem( "ID" );
          if ( attNode != null )
          {
            m_strID = attNode.Value;
          }

          // Only the first UpdateEngine child is read, because the loop breaks after it.
          foreach ( XmlNode loop in config.ChildNodes )
          {
            if( loop.Name == "UpdateEngine" )
            {
              attNode = loop.Attributes.GetNamedItem( @"proxyNameAndPort" );
              // An empty proxy value leaves the current name and port unchanged, which matches
              // Save writing an empty value when no proxy name is set.
              if ( attNode != null && attNode.Value.Length>0 )
              {
                if ( !_GetNameAndPort( attNode.Value, ref m_strProxyName, ref m_lProxyPort ) )
                {
                  throw new IMailAppException( (int)IMailAppException.Errors.ServiceSettingsFail );
                }
              }

              attNode = loop.Attributes.GetNamedItem( "intervalFullDays" );
              if ( attNode != null )
              {
                int iVal = 0;
                // Text that does not parse leaves the default or earlier value in place.
                if ( Int32.TryParse( attNode.Value, out iVal ) )
                {
                  m_lIntervalFullDays = iVal;
                }
              }

              attNode = loop.Attributes.GetNamedItem( "intervalDiffMinutes" );
              if ( attNode != null )
              {
                int iVal = 0;
                if ( Int32.TryParse( attNode.Value, out iVal ) )
                {
                  m_lIntervalDiffMinutes = iVal;
                }
              }

              attNode = loop.Attributes.GetNamedItem( "prioritySpeedBalanceMemory" );
              if ( attNode != null )
              {
                m_strPrioritySpeedBalanceMemory = attNode.Value;
              }

              attNode = loop.Attributes.GetNamedItem( "bEnableTelemetry" );
              if ( attNode != null )
              {
                  m_bEnableTelemetry = ( attNode.Value[0] == 't' );
              }

              break;
            }
          }

          // The return value tells whether the service element was found; Load does not check it,
          // so a missing element just leaves every field at its default.
          return true;
        }
        else
        {
          return false;
        }
      }
      catch ( Exception )
      {
        throw new IMailAppException( (int)IMailAppException.Errors.ServiceSettingsFail );    
      }
    }

    /// <summary>
    /// Updates the attribute if the node already has it, or creates it through the owning document
    /// and appends it.
    /// </summary>
    void SetAttribute ( XmlDocument xd, XmlNode Node, string strName, string strValue )
    {
      if ( Node.Attributes.GetNamedItem( strName ) != null )
      {
        Node.Attributes.GetNamedItem( strName ).Value = strValue;
      }
      else
      {
        XmlAttribute Att = xd.CreateAttribute ( strName );
        Att.Value = strValue;
        Node.Attributes.Append ( Att );

      }

    }

    /// <summary>
    /// Procedure writes info to StarEngine's section in configuration.xml
    /// </summary>
    private bool _SavePremiumFilterInfo()
    {
      // Save cannot run before Load, because only Load sets the path.
      if ( m_strConfig.Length == 0 )
      {
        throw new IMailAppException( (int)IMailAppException.Errors.ConfigMissing );
      }

      try
      {
        XmlDocument xd = new XmlDocument();
        // The read stream is closed at the end of the using block, before the XmlWriter below
        // opens the same path to overwrite it.
        using ( FileStream fs = new FileStream( m_strConfig, FileMode.Open, FileAccess.ReadWrite ) )
          xd.Load( fs );

        // unique to services
        XmlNode config = xd.DocumentElement.SelectSingleNode(@"StarEngine");

        if ( config != null )
        {
          bool bLogError = true;
          bool bLogWarning = true;
          bool bLogInformation = true;

          // This reverses the mapping used when loading: logging off writes all three levels as
          // false, and logging on without verbose writes true, true, false. A file holding true,
          // false, true therefore comes back as false, false, false after a load and a save.
          if ( !m_bEnableLogging )
          {
            bLogError = false;
            bLogWarning = false;
            bLogInformation = false;
          }
          else if ( !m_bEnableVerboseLogging)
          {
            bLogInformation = false;
          }

          SetAttribute ( xd, config, "bLogError", bLogError ? @"true" : @"false" );
          SetAttribute ( xd, config, "bLogWarning", bLogWarning ? @"true" : @"false" );
          SetAttribute ( xd, config, "bLogInformation", bLogInformation ? @"true" : @"false" );

          SetAttribute( xd, config, "bEnableSubjectHeaderCheck", m_bEnableSubjectHeaderCheck ? @"true" : @"false" );
          SetAttribute( xd, config, "bEnableFromToHeaderCheck", m_bEnableFromToHeaderCheck ? @"true" : @"false" );
          SetAttribute( xd, config, "ID", m_strID );
          
          foreach ( XmlNode loop in config.ChildNodes )
          {
            if( loop.Name == "UpdateEngine" )
            {
              StringBuilder sbTemp = new StringBuilder( @"" );
              // With no proxy name the attribute is written empty, whatever the port, so a load
              // that follows keeps the proxy unchanged.
              if ( m_strProxyName.Length == 0 )
              {
                sbTemp.Length = 0;
              }
              else
              {
                sbTemp.AppendFormat( @"{0}:{1}", m_strProxyName, m_lProxyPort );
              }
              SetAttribute ( xd, loop, "proxyNameAndPort", sbTemp.ToString() );
              SetAttribute( xd, loop, "intervalFullDays", m_lIntervalFullDays.ToString() );
              SetAttribute( xd, loop, "intervalDiffMinutes", m_lIntervalDiffMinutes.ToString() );
              SetAttribute( xd, loop, "prioritySpeedBalanceMemory", m_strPrioritySpeedBalanceMemory );
              SetAttribute ( xd, loop, "bEnableTelemetry", m_bEnableTelemetry ? @"true" : @"false" );

              break;
            }
          }
          
          // If the service element is missing, nothing is written and the method still returns
          // true.
          XmlWriterSettings xws = new XmlWriterSettings();
          xws.Encoding = Encoding.ASCII;
          xws.Indent = true;

          XmlWriter xw = XmlWriter.Create ( m_strConfig, xws );

          // save it all to the file...
          xd.Save ( xw );
          xw.Close();
        }
      }
      catch ( Exception )
      {
        // A failed save is reported with the same ServiceSettingsFail code as a failed load.
        throw new IMailAppException( (int)IMailAppException.Errors.ServiceSettingsFail );
      }

      return true;
    }
    /// <summary>
    /// Splits on every colon, so "host:8080" gives the name "host" and port 8080, while "a:b:c" or
    /// a value with no colon returns false with neither output changed.
    /// </summary>
    protected bool _GetNameAndPort( string strNameAndPort, ref string strName, ref int lPort )
    {
      string[] parts;

      parts = strNameAndPort.Split( ':' );

      if ( parts.Length != 2 )
      {
        return false;
      }

      // The name is assigned before the empty check, so ":80" returns false but leaves the name
      // set to empty.
      strName = parts[0];

      if ( strName.Length == 0 )
      {
        return false;
      }

      // A port that is not a number throws here after the name has already been updated; during
      // loading this becomes ServiceSettingsFail, but through ProxyNamePort it reaches the caller.
      lPort = Convert.ToInt32( parts[1] );

      return true;
    }

    private void UpgradeTo921()
    {
      // this function is used to remove typeSizeLimit tags from configuration.xml
      try
      {
        System.IO.StreamReader sr = null;
        try
        {
          // Copies the configuration line by line into a ".bak" file, dropping every whole line
          // that contains the tag text, even if other markup shares that line.
          sr = new System.IO.StreamReader(m_strConfig);
        }
        catch( Exception ex )
        {
          throw ex;
        }

        System.IO.StreamWriter sw = null;
        try
        {
          sw = new System.IO.StreamWriter(m_strConfig + ".bak");
        }
        catch( Exception ex )
        {
          sr.Close();
          throw ex;
        }

        while ( !sr.EndOfStream )
        {
          string s = sr.ReadLine();
          if( !s.Contains( "typeSizeLimit" ) )
          {
            sw.WriteLine(s);
          }
        }

        sr.Close();
        sw.Close();

        try
        {
          System.IO.File.Delete( m_strConfig );
          // The original is deleted and the filtered copy is renamed into its place, so the XML
          // load below reads the cleaned file.
          System.IO.File.Move( m_strConfig + ".bak", m_strConfig );
        }
        catch( Exception ex )
        {
          throw ex;
        }

        XmlDocument xd = new XmlDocument();
        using ( FileStream fs = new FileStream( m_strConfig, FileMode.Open, FileAccess.ReadWrite ) )
          xd.Load( fs );

        // Stamping the version here is what keeps Load from running the upgrade again on the next
        // start.
        SetAttribute ( xd, xd.DocumentElement, "ConfigVer", "9.21" );

        XmlNode config = xd.DocumentElement.SelectSingleNode(@"StarEngine");
        if( config != null )
        {
          // Attributes that already exist are left alone, so the upgrade only fills gaps with the
          // current field values and does not overwrite stored settings.
          if( config.Attributes.GetNamedItem( "bEnableSubjectHeaderCheck" ) == null )
          {
            SetAttribute ( xd, config, "bEnableSubjectHeaderCheck", m_bEnableSubjectHeaderCheck ? "true" : "false" );
          }

            if( config.Attributes.GetNamedItem( "bEnableFromToHeaderCheck" ) == null )
            {
              SetAttribute ( xd, config, "bEnableFromToHeaderCheck", m_bEnableFromToHeaderCheck ? "true" : "false" );
            }

            foreach ( XmlNode loop in config.ChildNodes )
            {
              if( loop.Name == "UpdateEngine" )
              {
                // As when loading, only the first UpdateEngine child is checked.
                if( loop.Attributes.GetNamedItem( "bEnableTelemetry" ) == null )
                {
                  SetAttribute ( xd, loop, "bEnableTelemetry", m_bEnableTelemetry ? @"true" : @"false" );
                }

                break;
              }
            }
          }

          // The version stamp is written even when the service element is missing.
          XmlWriterSettings xws = new XmlWriterSettings();
          xws.Encoding = Encoding.ASCII;
          xws.Indent = true;

          XmlWriter xw = XmlWriter.Create ( m_strConfig, xws );

          // save it all to the file...
          xd.Save ( xw );
          xw.Close();
      }
      catch(Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Setting the key to empty is the whole of this override.
    /// </summary>
    protected override void SetServiceKey()
    {
      /// Don't need this for StarEngine, might not even need to save status
      strServiceKey = String.Empty;
    }

  }
}
