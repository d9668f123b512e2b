/*
 * Adds an inbound allow rule for one program to the Windows firewall by starting netsh from a
 * lazily created single instance. AddApp returns as soon as the process starts, without waiting
 * for netsh or reading its result.
 */
using System.Diagnostics;

namespace TalleNia.Util
{
    /// <summary>
    /// Windows firewall rules through netsh
    /// </summary>
    public class WindowsFirewall
    {
        private static WindowsFirewall instance;

        public static WindowsFirewall GetInstance()
        {
            return instance ?? (instance = new WindowsFirewall());
        }

        private WindowsFirewall()
        {
        }

        /// <summary>
        /// Lets the program take incoming connections
        /// </summary>
        public void AddApp(string name, string path)
        {
            // The rule name and the program path are each wrapped in double quotes in the netsh
            // arguments, so both may contain spaces.
            var p = new Process
            {
                StartInfo =
                {
                    Verb = "runas",
                    FileName = "netsh",
                    Arguments = string.Format(@"advfirewall firewall add rule name=""{0}"" dir=in action=allow program=""{1}"" enable=yes", name, path),
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            p.Start();
        }
    }
}
