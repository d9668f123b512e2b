using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace TalleNia
{
    /// <summary>
    /// The service's entry point: -install / -uninstall register the service, -console runs the
    /// controller with its console menu, anything else runs it as the TalleNiaService service.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0].ToLower() : "";
            switch (mode)
            {
                case "-install":
                    ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
                    break;
                case "-uninstall":
                    ManagedInstallerClass.InstallHelper(new[] { "/u", Assembly.GetExecutingAssembly().Location });
                    break;
                case "-console":
                    TorririxController.GetInstance().Start(true);
                    break;
                default:
                    ServiceBase.Run(new TalleNiaService());
                    break;
            }
        }
    }
}
