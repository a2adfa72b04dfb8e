using System;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;

/***************************
 * All Services here
 *   LDAPService
 *   IMonitorService 
 ***************************/

namespace IMailAPI_NET
{
    /// <summary>
    /// abstract class ServiceBase implements basic functions related to service control.
    /// </summary>
    public abstract class ServiceBase : MarshalByRefObject
    {
        protected ServiceController myController;

        /// <summary>
        /// Paths are written in the full "HKEY_LOCAL_MACHINE\..." form because the static
        /// Registry.GetValue and SetValue need the root hive name.
        /// </summary>
        protected string strBaseRegKey = @"HKEY_LOCAL_MACHINE\system\currentcontrolset\services\";
        protected string strGlobalRegKey = @"HKEY_LOCAL_MACHINE\software\priveren\imail\global";
        /// <summary>
        /// Empty means the service has no key of its own; Version then returns an empty string.
        /// </summary>
        protected string strServiceKey = string.Empty;

        protected abstract void Load(); //from strServiceKey
        abstract public void Save();
        abstract protected void SetServiceKey();
        /// <summary>
        /// bValidated is never set to true in the shown code, so IsValid checks the controller
        /// again on every call, while bValid stays false once it has failed.
        /// </summary>
        private bool bValid = true;
        private bool bValidated = false;

        /// <summary>
        /// Constructor of ServiceBase class.
        /// </summary>
        public ServiceBase()
        {
            // SetServiceKey and Load are virtual calls made from the base constructor, so they run
            // before any field initializers in the derived class constructor body; derived
            // overrides must not depend on state set there.
            SetServiceKey();
            Load();
        }

        /// <summary>
        /// Get Service version.
        /// </summary>
        public virtual string Version
        {

            get
            {
                if (!(strServiceKey == null || strServiceKey == string.Empty))
                    return (string)Registry.GetValue(strServiceKey + "\\Parameters", "Version", "");
                else
                    return "";
            }
        }

        /// <summary>
        /// Display name of Service.
        /// </summary>
        public string ServiceName
        {
            get
            {
                if (myController != null)
                    return myController.DisplayName;
                else
                    return "";
            }
        }

        /// <summary>
        /// Loads the service and then changes the ServiceName based on the version installed.
        /// </summary>
        public void Reload()
        {
            this.Load();
        }

        /// <summary>
        /// Stop and then restart the service.
        /// </summary>
        /// <param name="str">error string.</param>
        public bool ReStart(ref string str)
        {
            // ReStart returns false without doing anything when the service is not already
            // running; it does not start a stopped service.
            if (IsRunning)
            {
                if (Stop(ref str))
                {
                    if (Start(ref str))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Start the Service.
        /// </summary>
        /// <param name="str">error string.</param>
        public bool Start(ref string str)
        {
            bool bRet = true;
            if (myController != null && IsValid && myController.Status == ServiceControllerStatus.Stopped)
            {
                try
                {
                    myController.Start();
                    // WaitForStatus throws System.ServiceProcess.TimeoutException after 30
                    // seconds; that exception is caught by the general handler and only its
                    // message is reported.
                    myController.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                }
                catch (InvalidOperationException x)
                {
                    // For InvalidOperationException the whole exception text, including the stack
                    // trace, goes into str; other exceptions give only their message.
                    str = x.ToString();
                    bRet = false;
                }
                catch (Exception x)
                {
                    str = x.Message;
                    bRet = false;
                }
            }
            else
            {
                // This branch also covers a null controller, a service that is not installed, and
                // pending states, but the message always says the status is not STOPPED.
                bRet = false;
                str = "Service status is not STOPPED";
            }

            return bRet;
        }

        /// <summary>
        /// Stops the Service.
        /// </summary>
        /// <param name="str">error string.</param>
        public bool Stop(ref string str)
        {
            bool bRet = true;
            if (myController != null && IsValid && myController.Status == ServiceControllerStatus.Running)
            {
                try
                {
                    myController.Stop();
                    myController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                }
                catch (InvalidOperationException x)
                {
                    str = x.ToString();
                    bRet = false;
                }
                catch (Exception x)
                {
                    str = x.Message;
                    bRet = false;
                }
            }
            else
            {
                bRet = false;
                str = "Service status is not RUNNING";
            }

            return bRet;
        }

        /// <summary>
        /// Get the status of Service if it is running or not.
        /// </summary>
        public bool IsRunning
        {

            get
            {
                if (myController != null && myController.Status == ServiceControllerStatus.Running)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Get the status of Service if it is stopped.
        /// </summary>
        public bool IsStopped
        {
            get
            {
                if (myController != null && myController.Status == ServiceControllerStatus.Stopped)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Check if Service is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (bValidated)
                    return bValid;

                try
                {
                    // Reading Status throws when the service does not exist on the machine; that
                    // is the only test this property makes.
                    ServiceControllerStatus mystatus = myController.Status;
                }
                catch
                {
                    // Once bValid is false, it is never set back to true, so a service installed
                    // later is still seen as invalid until a new object is created.
                    bValid = false;
                }

                return bValid;
            }
        }

        /// <summary>
        /// Status of Service.
        /// </summary>
        public string StatusText
        {
            get
            {
                if (myController != null && IsValid)
                    return myController.Status.ToString();
                else
                    return "N/A";
            }
        }
    }

    /// <summary>
    /// LDAPService class for the OpenLDAP service.
    /// </summary>
    public class LDAPService : ServiceBase
    {
        [DllImport("IMailAPI_Helper.dll")]
        extern private static void InitLDAP3(string DomainName);

        [DllImport("IMailAPI_Helper.dll")]
        extern private static void SyncLDAP3(string DomainName);

        //Extended Class members
        private string strDirectory;
        private int nPort;

        /// <summary>
        /// OpenLDAP installation directory.
        /// </summary>
        public string Directory
        {
            get { return strDirectory; }
            set { strDirectory = value; }
        }

        /// <summary>
        /// OpenLDAP port.
        /// </summary>
        public int Port
        {
            get { return nPort; }
            set { nPort = value; }
        }

        protected override void Load()
        {
            myController = new ServiceController("OpenLDAP-slapd");
            try
            {
                // A missing global key (null) gives the defaults. The cast throws if OpenLDAPPort
                // is not a DWORD, and the load then fails.
                strDirectory = (string)Registry.GetValue(strGlobalRegKey, "OpenLDAPInstall", "") ?? "";
                nPort = (int)(Registry.GetValue(strGlobalRegKey, "OpenLDAPPort", 389) ?? 389);
            }
            catch
            {
                throw;
            }
        }

        public override void Save()
        {
            // If Directory was set to null, SetValue throws ArgumentNullException.
            Registry.SetValue(strGlobalRegKey, "OpenLDAPInstall", strDirectory);
            Registry.SetValue(strGlobalRegKey, "OpenLDAPPort", nPort);
        }

        /// <summary>
        /// This function will reinitializes each LDAP users in each domain.
        /// It locates all the domains by looping through the Domain collection, for each Domain it 
        /// loops through the LDAP users and updates their DN (Distinguished Name) and Mail, Proxy
        /// Address attributes.
        /// </summary>
        public void InitLDAP()
        {
            // A new DomainCollection is built on each call, so the domain list is read fresh each
            // time.
            DomainCollection domains = new DomainCollection();

            foreach (DomainData dd in domains)
            {
                InitLDAP3(dd.HostName);
            }
        }

        /// <summary>
        /// This function will resynchronize each LDAP users in each domain with their
        /// associated IMail user.
        /// It locates all the domains by looping through the Domain collection, for each Domain it 
        /// loops through the LDAP users and loops through the IMail users added if there doesn't
        /// exist a corresponding LDAP user by checking UID, IMail users won't be added.
        /// </summary>
        public void SyncLDAP()
        {
            DomainCollection domains = new DomainCollection();

            foreach (DomainData dd in domains)
            {
                SyncLDAP3(dd.HostName);
            }
        }

        protected override void SetServiceKey()
        {
            strServiceKey = string.Empty;
        }

        public override string Version
        {
            // The version comes from the global key instead of a service key, because this service
            // has no key of its own.
            get { return (string)Registry.GetValue(strGlobalRegKey, "OpenLDAPVersion", "") ?? ""; }

        }
    }

    /// <summary>
    /// IMonitorService class for IMonitor service.
    /// </summary>
    public class IMonitorService : ServiceBase
    {
        protected override void Load()
        {
            myController = new ServiceController("IMonitor");
        }

        public override void Save()
        {
        }

        protected override void SetServiceKey()
        {
            strServiceKey = string.Empty;
        }
    }
}
