/*
 * Installer picked up by the install tools through RunInstaller. It configures the process to run
 * as LocalSystem and registers the service as GCMon with automatic start.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TorleTor
{
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer
    {
        public WindowsServiceInstaller()
        {
            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller();

            // LocalSystem takes no credentials, so Username and Password stay null.
            processInstaller.Account = ServiceAccount.LocalSystem;
            processInstaller.Username = null;
            processInstaller.Password = null;

            serviceInstaller.DisplayName = "Tallanor Cloud Monitoring Service";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceInstaller.ServiceName = "GCMon";

            // Both installers must be added, or the install step skips the account or the service
            // entry.
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
