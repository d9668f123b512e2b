// Stand-in for the Windows service manager's client (System.ServiceProcess.ServiceController),
// which this machine lacks; mono-service stands in for the service manager that runs the service.
// Only what QuanoRel calls. It acts on the service that mono-service runs with the lock file
// /tmp/<name>.lock: Running while the process named in that file lives, Stopped otherwise. Stop
// sends that process SIGTERM, mono-service's stop signal; Start runs
// mono-service -l:/tmp/<name>.lock -d:<folder> <name>.exe, the folder taken from
// $TALLENIA_SERVICE_DIR (the current folder when it is not set).
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController
    {
        private const int SIGTERM = 15;

        private readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        private string LockFile
        {
            get { return "/tmp/" + name + ".lock"; }
        }

        public ServiceControllerStatus Status
        {
            get { return ServiceProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        /// <summary>
        /// The id of the live process named in the lock file; 0 when there is none.
        /// </summary>
        private int ServiceProcessId()
        {
            int pid;
            if (!File.Exists(LockFile) || !int.TryParse(File.ReadAllText(LockFile).Trim(), out pid))
            {
                return 0;
            }
            // A process that has ended but is not yet reaped is a zombie (state Z): not running
            string stat = "/proc/" + pid + "/stat";
            return File.Exists(stat) && File.ReadAllText(stat).Split(')')[1].Trim()[0] != 'Z' ? pid : 0;
        }

        public void Start()
        {
            string folder = Environment.GetEnvironmentVariable("TALLENIA_SERVICE_DIR") ?? ".";
            var startInfo = new ProcessStartInfo("mono-service", "-l:" + LockFile + " \"-d:" + folder + "\" " + name + ".exe") { UseShellExecute = false };
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }

        public void Stop()
        {
            int pid = ServiceProcessId();
            if (pid > 0)
            {
                kill(pid, SIGTERM);
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("The service did not reach " + desiredStatus + " in " + timeout);
                }
                Thread.Sleep(250);
            }
        }

        public void Close()
        {
        }

        [DllImport("libc")]
        private static extern int kill(int pid, int sig);
    }
}
