/*
 * Each test starts the service, sometimes with network links set up and with the stub tools and
 * WMI writing to a temporary tool log. It types console commands and checks the console output,
 * the tool log, the debug port and restarts.
 */
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using TorririxConfigurationLib;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// Console commands typed to the running service.
    /// </summary>
    public class ConsoleTests
    {
        // Loopback and an Ethernet interface with a MAC that makes it LAN 1; on the LAN, it has an
        // address and a default route
        private const string Link = "ip link set lo up && ip link add veth0 address 02:00:00:00:00:01 type veth peer name veth1 address 02:00:00:00:00:02"
                                    + " && ip link set veth0 up && ip link set veth1 up";
        private const string Lan = Link + " && ip addr add 10.77.0.2/24 dev veth0 && ip route add default via 10.77.0.1";

        [Fact]
        public void NetworkAdaptersAreListedResetAndSetFromTheConfiguration()
        {
            string toolLog = Path.GetTempFileName();
            var lan1 = new NetIfSettings { IpAddress = "10.77.0.5", NetMask = "255.255.255.0", Gateway = "10.77.0.1", DNS = "10.77.0.1" };
            using (var service = new RunningService(c => c.Lan1 = lan1, RunningService.ToolLog(toolLog), Lan))
            {
                service.Command("listnetif");
                service.WaitForOutput("veth0,02:00:00:00:00:01,veth0");
                // There is no LAN 9, so only "resetnetif 1" prints Reset. The check below counts
                // exactly one Reset line.
                service.Command("resetnetif 9");
                service.Command("resetnetif 1");
                service.WaitForOutput("Reset");

                Assert.Single(service.Output.Split('\n'), line => line.Trim() == "Reset");
                string tools = File.ReadAllText(toolLog);
                // These two lines come from the WMI stub's InvokeMethod. They must be adjacent and
                // in this order: Disable, then Enable.
                Assert.Contains("Win32_NetworkAdapter 02:00:00:00:00:01 Disable\nWin32_NetworkAdapter 02:00:00:00:00:01 Enable", tools);
                Assert.Contains("netsh interface ip set address veth0 static 10.77.0.5 255.255.255.0 10.77.0.1 1", tools);
                Assert.Contains("netsh interface ip set dns veth0 static 10.77.0.1 primary", tools);
            }

            // An adapter with no address, gateway or DNS server yet gets the configured ones too
            File.WriteAllText(toolLog, "");
            using (new RunningService(c => c.Lan1 = lan1, RunningService.ToolLog(toolLog), Link))
            {
                Assert.Contains("netsh interface ip set address veth0 static 10.77.0.5 255.255.255.0 10.77.0.1 1", File.ReadAllText(toolLog));
            }
            File.Delete(toolLog);
        }

        [Fact]
        public void UninstallAndUpgradeRunTheSetupHelper()
        {
            string toolLog = Path.GetTempFileName();
            using (var service = new RunningService(c => { }, RunningService.ToolLog(toolLog)))
            {
                service.Command("uninstall");
                service.Command("upgrade");
                RunningService.WaitFor(() => Regex.IsMatch(File.ReadAllText(toolLog), RunningService.SetupHelperUpgrade), 10, "the upgrade in " + toolLog);
                // This line is checked only after the wait for the upgrade line, and the uninstall
                // command was typed before the upgrade.
                Assert.Contains("TorririxSetupHelper.exe -u\n", File.ReadAllText(toolLog));

                // The service goes on
                service.Command("ver");
                service.WaitForOutput(TorririxVersion.Version.ToString());
            }
            File.Delete(toolLog);
        }

        [Fact]
        public void DebugOutputGoesOnWhileAClientWaitsAtTheLoginAndTheDebugFileIsSwitched()
        {
            // The TcpClient connects to the debug port and sends nothing, so it stays at the
            // login. The 1000 ms sleep gives the service time to accept it before the loop starts.
            using (var service = new RunningService(c => { }))
            using (new TcpClient("127.0.0.1", TorririxConfiguration.DEFAULT_DEBUG_PORT))
            {
                Thread.Sleep(1000);
                for (int shown = 1; shown <= 50; shown++)
                {
                    service.Command("save debug on");
                    service.Command("d");
                    service.Command("save debug off");
                    // Each round must add one more "Debug Levels:" line. That shows console output
                    // keeps coming while the client waits, and while the debug file is switched on
                    // and off, 50 times over.
                    RunningService.WaitFor(() => Regex.Matches(service.Output, "Debug Levels:").Count >= shown, 10, "debug levels " + shown);
                }
            }
        }

        [Fact]
        public void RestartBringsTheServiceBackRunning()
        {
            using (var service = new RunningService(c => { }))
            {
                // The count starts at 2 because the first "Now Running" banner comes from the
                // initial start. Three restarts must bring the count to 2, then 3, then 4.
                for (int started = 2; started <= 4; started++)
                {
                    service.Command("restart");
                    RunningService.WaitFor(() => Regex.Matches(service.Output, "Now Running").Count == started, 20, "running banner " + started);
                    Assert.True(RunningService.DebugPortAnswers());
                }
            }
        }
    }
}
