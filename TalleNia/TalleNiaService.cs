using System.ServiceProcess;
using TorririxConfigurationLib.Logging;

namespace TalleNia
{
    /// <summary>
    /// The Windows service: starts the controller on start and stops it on stop
    /// </summary>
    public class TalleNiaService : ServiceBase
    {
        public const string SERVICE_NAME = "TalleNiaService";

        public TalleNiaService()
        {
            ServiceName = SERVICE_NAME;
        }

        protected override void OnStart(string[] args)
        {
            TorririxController.GetInstance().Start(false);
        }

        protected override void OnStop()
        {
            TorririxController.GetInstance().Stop("SERVICE", TorririxRebootReason.ServiceControl);
        }
    }
}
