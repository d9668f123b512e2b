using System.Text;
using TorririxConfigurationLib.Logging.CallLogs;

namespace TalleNia.XmlLogger
{
    /// <summary>
    /// The call log: call records as XML fragments in the call log folder
    /// </summary>
    public class TorririxCallLog : TorririxLog
    {
        private static TorririxCallLog instance;

        public static TorririxCallLog GetInstance()
        {
            return instance ?? (instance = new TorririxCallLog());
        }

        private TorririxCallLog() : base(TorririxController.CALL_LOG_FOLDER, TorririxController.CALL_LOG_FILENAME)
        {
        }

        /// <summary>
        /// Logs the record's XML element
        /// </summary>
        public void Log(TorririxCallLogBaseRecord record)
        {
            Log(Encoding.UTF8.GetBytes(record.GetXmlElement().ToString()));
        }
    }
}
