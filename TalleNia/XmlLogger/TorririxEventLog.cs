using System.Text;
using TorririxConfigurationLib.Logging.EventLogs;

namespace TalleNia.XmlLogger
{
    /// <summary>
    /// The event log: event records as XML fragments in the event log folder
    /// </summary>
    public class TorririxEventLog : TorririxLog
    {
        private static TorririxEventLog instance;

        public static TorririxEventLog GetInstance()
        {
            return instance ?? (instance = new TorririxEventLog());
        }

        private TorririxEventLog() : base(TorririxController.EVENTLOG_FOLDER, TorririxController.EVENT_LOG_FILENAME)
        {
        }

        /// <summary>
        /// Logs the record's XML element
        /// </summary>
        public void Log(TorririxEventLogBaseRecord record)
        {
            Log(Encoding.UTF8.GetBytes(record.GetXmlElement().ToString()));
        }
    }
}
