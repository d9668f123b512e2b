/*
 * Marked with RunInstaller so that Program's AssemblyInstaller finds it. It runs the service as
 * LocalSystem, sets both its service name and display name to TalleNiaService.SERVICE_NAME, and
 * sets it to start automatically.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TalleNia
{
    /// <summary>
    /// Registers TalleNiaService with the service manager (run by -install / -uninstall)
    /// </summary>
    [RunInstaller(true)]
    public class TalleNiaServiceInstaller : Installer
    {
        public TalleNiaServiceInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = TalleNiaService.SERVICE_NAME,
                DisplayName = TalleNiaService.SERVICE_NAME,
                StartType = ServiceStartMode.Automatic
            });
        }
    }
}
