/*
 * Registers the program as an automatically starting Windows service named SiteMonitorEnterprise
 * that runs under LocalSystem; RunInstaller lets install tools find both installer classes.
 */
using System.Configuration.Install;

using System.ServiceProcess;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ComponentModel;


namespace SiteMonitorEnterprise {
    [RunInstaller(true)]
    public sealed class SMEServiceInstallerProcess: ServiceProcessInstaller {

        public SMEServiceInstallerProcess() {
            Account = ServiceAccount.LocalSystem;
        }
    }

    [RunInstaller(true)]
    public sealed class SMEServiceInstaller: ServiceInstaller {

        public SMEServiceInstaller() { 
            Description = "SiteMonitor Enterprise to monitor your websites/hosts";
            DisplayName = "SiteMonitor Enterprise";
            ServiceName = "SiteMonitorEnterprise";
            StartType = ServiceStartMode.Automatic;
        }

    }
}
