/*
 * Checks that QuanoRel.exe, run under mono with the test directory as the service directory,
 * starts the service when none runs and restarts it when one does. Each time, the service's
 * process id is read from the lock file. Two runs that give different ids, with two Starting
 * events and a Stopping event in the event log, show a restart.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace TalleNia.Tests
{
    public class QuanoRelTests
    {
        // The lock file of the service that mono-service runs, as the README's command names it
        private const string LockFile = "/tmp/TalleNiaService.lock";

        private static readonly string dir = Path.GetDirectoryName(typeof(QuanoRelTests).Assembly.Location);

        private static void RunQuanoRel()
        {
            // Each run must exit with code 0 within 60 s.
            var psi = new ProcessStartInfo("mono", Path.Combine(dir, "QuanoRel.exe")) { UseShellExecute = false };
            psi.EnvironmentVariables["TALLENIA_SERVICE_DIR"] = dir;
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        private static int ServiceProcessId()
        {
            // Polls every 50 ms for up to 30 s; the lock file only counts once the debug port also
            // greets a connection.
            RunningService.WaitFor(() => File.Exists(LockFile) && RunningService.DebugPortAnswers(), 30, "the service under mono-service");
            return int.Parse(File.ReadAllText(LockFile).Trim());
        }

        // QuanoRel starts the service where none runs, and restarts it where one does
        [Fact]
        public void QuanoRelStartsTheServiceUnderMonoServiceAndRestartsIt()
        {
            RunningService.Configure(c => { });
            // Default configuration, cleared logs and no lock file, so the first run finds no
            // service running.
            File.Delete(LockFile);

            RunQuanoRel();
            int first = ServiceProcessId();
            RunQuanoRel();
            int second = ServiceProcessId();
            try
            {
                Assert.NotEqual(first, second);
                RunningService.WaitFor(() => Regex.Matches(RunningService.LogText(TorririxController.EVENTLOG_FOLDER), "Status=\"Starting\"").Count == 2, 10, "the second Starting boot event");
                Assert.Contains("Status=\"Stopping\"", RunningService.LogText(TorririxController.EVENTLOG_FOLDER));
            }
            finally
            {
                // The restarted service is killed and its lock file removed, even when an
                // assertion failed.
                Process.GetProcessById(second).Kill();
                File.Delete(LockFile);
            }
        }
    }
}
