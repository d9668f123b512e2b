/*
 * Chooses a run mode from the first command-line argument, ignoring case. It then does one of four
 * things: registers or removes the service through this assembly's installers, runs the controller
 * from a console, or hands control to the service manager.
 */
using System.Collections;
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
            // With no arguments the mode is empty and falls to the default, so a bare start runs
            // as a service; "-CONSOLE" becomes "-console".
            string mode = args.Length > 0 ? args[0].ToLower() : "";
            switch (mode)
            {
                case "-install":
                    using (var installer = new AssemblyInstaller(Assembly.GetExecutingAssembly(), null) { UseNewContext = true })
                    {
                        IDictionary state = new Hashtable();
                        installer.Install(state);
                        // Commit gets the same state dictionary that Install filled, which
                        // completes the installation.
                        installer.Commit(state);
                    }
                    break;
                case "-uninstall":
                    using (var installer = new AssemblyInstaller(Assembly.GetExecutingAssembly(), null) { UseNewContext = true })
                    {
                        installer.Uninstall(null);
                    }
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
