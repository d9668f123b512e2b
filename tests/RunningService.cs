using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TorririxConfigurationLib;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// TalleNiaService.exe started in console mode as its own process, over a configuration file
    /// the test writes first, and killed when disposed. With no key, the service stops itself 60 s
    /// after start: a test does its work well inside that.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        /// <summary>
        /// Writes the default configuration, changed by configure, and the given logs cleared,
        /// then starts the service (with the given environment variables set; in a network
        /// namespace of its own, made by the network commands, when they are given) and waits for
        /// its running banner.
        /// </summary>
        public RunningService(Action<TorririxConfiguration> configure, IDictionary<string, string> environment = null, string network = null)
        {
            Configure(configure);

            string dir = Path.GetDirectoryName(typeof(TorririxController).Assembly.Location);
            var startInfo = new ProcessStartInfo(network == null ? "mono" : "unshare", network == null
                ? "TalleNiaService.exe -console"
                : "-rn sh -c \"" + network + " && exec mono TalleNiaService.exe -console\"")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var variable in environment ?? new Dictionary<string, string>())
                startInfo.EnvironmentVariables[variable.Key] = variable.Value;
            process = Process.Start(startInfo);
            process.OutputDataReceived += (o, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (o, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            WaitForOutput("Now Running");
            Thread.Sleep(500);
        }

        /// <summary>
        /// Writes the default configuration, changed by configure, for the next start of the
        /// service, and clears the event and call logs.
        /// </summary>
        public static void Configure(Action<TorririxConfiguration> configure)
        {
            TorririxConfiguration.Default();
            configure(TorririxConfiguration.GetInstance());
            Directory.CreateDirectory(TorririxController.CONFIG_FOLDER);
            File.Delete(TorririxController.OLD_CONFIG_FILE_LOC);
            using (var file = new FileStream(TorririxController.CONFIG_FILE_LOC, FileMode.Create))
            {
                TorririxConfiguration.GetInstance().SaveToFile(file);
            }
            foreach (string folder in new[] { TorririxController.EVENTLOG_FOLDER, TorririxController.CALL_LOG_FOLDER })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The setup helper's upgrade run in the tool log. Mono splits a program's argument string
        /// as a POSIX shell does, so the backslashes of the installer's path do not reach it.
        /// </summary>
        public const string SetupHelperUpgrade = @"TorririxSetupHelper\.exe -up E:\\?Install\\?TalleNiaSetup\.msi";

        /// <summary>
        /// The environment of a run whose Windows tool stand-ins (stubs/bin) log to toolLog.
        /// </summary>
        public static IDictionary<string, string> ToolLog(string toolLog)
        {
            string stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(RunningService).Assembly.Location), "../../../../stubs/bin"));
            return new Dictionary<string, string>
            {
                { "PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH") },
                { "TALLENIA_TOOL_LOG", toolLog }
            };
        }

        /// <summary>
        /// Whether the service's debug port greets a new connection with its login prompt.
        /// </summary>
        public static bool DebugPortAnswers()
        {
            try
            {
                using (var tcp = new TcpClient("127.0.0.1", TorririxConfiguration.DEFAULT_DEBUG_PORT) { ReceiveTimeout = 5000 })
                {
                    var buffer = new byte[64];
                    int n = tcp.GetStream().Read(buffer, 0, buffer.Length);
                    return Encoding.ASCII.GetString(buffer, 0, n).Contains("User Name");
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>
        /// Types a console command.
        /// </summary>
        public void Command(string command)
        {
            process.StandardInput.WriteLine(command);
        }

        public string WaitForOutput(string text, int seconds = 15)
        {
            WaitFor(() => Output.Contains(text), seconds, "service output: " + text);
            return Output;
        }

        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), "Waited in vain for " + what);
        }

        /// <summary>
        /// The text of a log folder (event log or call log), as it is on disk.
        /// </summary>
        public static string LogText(string folder)
        {
            var text = new StringBuilder();
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder))
                    text.Append(File.ReadAllText(file));
            }
            return text.ToString();
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit(10000);
        }
    }
}
