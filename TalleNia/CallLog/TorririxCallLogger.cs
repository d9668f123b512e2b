/*
 * A single shared logger for call records, built on the XML logger base class, which queues items
 * and writes them to the call-log file. GetInstance creates the one instance on first use and
 * returns it afterwards. Log passes each record to the base class. GenerateData builds fixed
 * sample call records stamped with UTC time and logs them in timed bursts. Queued records reach
 * disk only after Start has been called on the instance, because Start is what launches the base
 * class's worker thread.
 */
using System.Threading;
using TorririxConfigurationLib.Logging.CallLogs;

namespace TalleNia.CallLog
{
    /// <summary>
    /// Logger for saving calllog.xml for Call_Controller.
    /// </summary>
    [System.Obsolete("Don't use this!", true)]
    public class TorririxCallLogger : XmlLogger.BaseXmlLogger
    {
        /// <summary>
        /// The instance
        /// </summary>
        private static TorririxCallLogger instance = null;

        /// <summary>
        /// The lock object
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="TorririxCallLogger"/> class.
        /// </summary>
        private TorririxCallLogger()
            : base(TorririxController.CALLLOG_FILE_LOC, "TorririxCallLog", Util.DebugLvl.TORRIRIX_CALL_LOGGER)
        {
            // The thread is created but never started, so GenerateData does not run.
            Thread th = new Thread(new ThreadStart(GenerateData));
        }

        /// <summary>
        /// Logs the specified record.
        /// </summary>
        /// <param name="record">The record.</param>
        public void Log(TorririxCallLogBaseRecord record)
        {
            // LogItem does not write to disk. It stores the record among the recent entries (at
            // most 100), calls OnEvent subscribers on this thread, then queues the record and
            // wakes the worker.
            LogItem(record);
        }

        /// <summary>
        /// Each inner pass logs 5 records and sleeps 90 ms, which is about 55 records per second.
        /// Each outer pass logs 5000 records and then sleeps 300000 ms (5 minutes), matching the
        /// default save interval.
        /// </summary>
        private void GenerateData()
        {
            // The loop runs 1000 outer passes of 5000 records each, so 5,000,000 records in all.
            // Sleeping alone takes 1000 × (1000 × 90 ms + 300 s) = 390,000 s, about 108 hours.
            for (int j = 0; j < 1000; ++j)
            {
                // Each outer pass spends at least 90 s in its inner loop (1000 × 90 ms) before the
                // long pause.
                for (int i = 0; i < 1000; ++i)
                {
                    // The five records in a pass differ only in CallId, from 00000001 to 00000005.
                    // UtcNow is read as each initializer runs, so the five timestamps are close
                    // together but need not match.
                    Log(new TorririxCallLogCallRecord()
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

                    // Each call builds a new record object, so the queue and the recent-entries
                    // list hold five separate items per pass.
                    Log(new TorririxCallLogCallRecord()
                    {
                        Record = new TorririxConfigurationLib.Logging.TorririxCallRecord()
                     {
                          CallId = "CABECABE00000002",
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

                    Log(new TorririxCallLogCallRecord()
                    {
                        Record = new TorririxConfigurationLib.Logging.TorririxCallRecord()
                     {
                          CallId = "CABECABE00000003",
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

                    Log(new TorririxCallLogCallRecord()
                    {
                        Record = new TorririxConfigurationLib.Logging.TorririxCallRecord()
                     {
                          CallId = "CABECABE00000004",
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

                    Log(new TorririxCallLogCallRecord()
                    {
                        Record = new TorririxConfigurationLib.Logging.TorririxCallRecord()
                     {
                          CallId = "CABECABE00000005",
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

                    // The worker writes a batch at most once per 500 ms, so roughly five or six
                    // inner passes, about 25 to 30 records, go into each pending-file write.
                    System.Threading.Thread.Sleep(90);
                }

                // No records arrive during this pause. The worker only waits, and it can start the
                // main save once 300 s have passed since the last one and new pending items exist.
                System.Threading.Thread.Sleep(300000);
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns></returns>
        public static TorririxCallLogger GetInstance()
        {
            // Double-checked locking means at most one instance is created even when several
            // threads call this at the same time.
            if (instance == null)
            {
                // The lock is taken only while no instance exists, so later calls return without
                // locking.
                lock (lockObject)
                {
                    // Another thread may have created the instance while this one was waiting for
                    // the lock.
                    if (instance == null)
                    {
                        // The base constructor creates the log folder if it is missing and builds
                        // the "{0}" path format from CALLLOG_FILE_LOC. Start is not called here.
                        instance = new TorririxCallLogger();
                    }
                }
            }

            // Every call after the first returns this same object.
            return instance;
        }
    }
}
