/*
 * Provides one lazily created XML event logger whose Log method passes each event record to the
 * base logger's LogItem. The constructor gives the base class the event log file location, the
 * root element name "TorririxEventLog" and a debug level, so the base class decides how files are
 * named and saved. GetInstance creates the single instance with a double-checked lock.
 * GenerateData builds five kinds of sample records and logs them in timed batches.
 */
using TorririxConfigurationLib.Logging.EventLogs;

namespace TalleNia.EventLog
{
    /// <summary>
    /// Logger for saving eventlog.xml for Call_Controller.
    /// </summary>
    [System.Obsolete("Don't use this!", true)]
    public class TorririxEventLogger : XmlLogger.BaseXmlLogger
    {
        /// <summary>
        /// The instance
        /// </summary>
        private static TorririxEventLogger instance = null;

        /// <summary>
        /// The lock object
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="TorririxEventLogger"/> class.
        /// </summary>
        private TorririxEventLogger()
            : base(TorririxController.EVENTLOG_FILE_LOC, "TorririxEventLog", Util.DebugLvl.TORRIRIX_EVENT_LOGGER)
        {
        }

        /// <summary>
        /// Logs the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        public void Log(TorririxEventLogBaseRecord record)
        {
            // LogItem stores the record in the base logger's recent-events list, raises OnEvent
            // and enqueues it for the worker thread, so the file is written later on that thread.
            LogItem(record);
        }

        private void GenerateData()
        {
            // Runs 1000 batches, and each batch ends with a five-minute pause.
            for (int j = 0; j < 1000; ++j)
            {
                // Each pass logs five records, so one batch holds 5000 records and takes at least
                // 90 seconds (1000 × 90 ms).
                for (int i = 0; i < 1000; ++i)
                {
                    // Every record takes its Time from DateTime.UtcNow when it is built, so
                    // records in one pass differ only by construction time.
                    Log(new TorririxEventLogRebootEvent()
                    {
                        Account = new TorririxConfigurationLib.Logging.TorririxUserAccount()
                        {
                            EndPoint = "10.1.1.55:80",
                            User = "admin"
                        },
                        Time = System.DateTime.UtcNow
                    });

                    Log(new TorririxEventLogBootEvent()
                    {
                        Time = System.DateTime.UtcNow,
                        TorririxVersion = "1.3.0.0"
                    });

                    Log(new TorririxEventLogConnectionEvent()
                    {
                        EndPoint = "10.1.1.100:45000",
                        IsConnected = true,
                        SiteId = 1,
                        Time = System.DateTime.UtcNow
                    });

                    Log(new TorririxEventLogCallFailedEvent()
                    {
                        Record = new TorririxConfigurationLib.Logging.TorririxCallRecord()
                     {
                          CallId = "CABECABE00000001",
                          CallType = TorririxConfigurationLib.TorririxCallType.Normal,
                          Dialed = "5555550100",
                          Duration = "PT0S",
                          Line = "Company Line 1",
                          OverDialed = "555",
                          SourceId = 1,
                          ShutdownReason = TorririxConfigurationLib.Logging.TorririxCallStatus.NormalShutdown
                     },
                     Time = System.DateTime.UtcNow,
                    });
                    
                    Log(new TorririxEventLogLoginEvent()
                    {
                        Account = new TorririxConfigurationLib.Logging.TorririxUserAccount()
                        {
                            EndPoint = "10.1.1.55:80",
                            User = "admin"
                        },
                        IsAuthenticated = true,
                        Time = System.DateTime.UtcNow
                    });

                    // Waits 90 ms between passes, which gives about 11 passes, or 55 records, per
                    // second.
                    System.Threading.Thread.Sleep(90);
                }

                // 300000 ms is five minutes, the same length as the base class's default save
                // interval of 300 seconds.
                System.Threading.Thread.Sleep(300000);
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns></returns>
        public static TorririxEventLogger GetInstance()
        {
            // Checking first without the lock avoids taking it once the instance exists.
            if (instance == null)
            {
                lock (lockObject)
                {
                    // Checked again under the lock because another thread may have created the
                    // instance while this one waited.
                    if (instance == null)
                    {
                        instance = new TorririxEventLogger();
                    }
                }
            }

            return instance;
        }
    }
}
