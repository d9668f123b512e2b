using System;
using System.ServiceProcess;

namespace QuanoRel
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Stop must finish before Start, since starting a service that is still running or
            // stopping throws.
            StopService();
            StartService();
        }

        private static void StartService()
        {
            try
            {
                var sc = new ServiceController("TalleNiaService");
                sc.Start();
            }
            catch (Exception)
            {
                // The restart failed: the exit code says so
                Environment.ExitCode = 1;
            }
        }

        private static void StopService()
        {
            try
            {
                var sc = new ServiceController("TalleNiaService");
                if (sc.Status != ServiceControllerStatus.Stopped && sc.Status != ServiceControllerStatus.StopPending)
                {
                    sc.Stop();
                }

                // Runs even if the service was already stopping, so StartService follows a full
                // stop; after thirty seconds this throws, Close is skipped and the start is still tried.
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                sc.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
