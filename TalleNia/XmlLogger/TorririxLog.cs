using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using TalleNia.Util;

namespace TalleNia.XmlLogger
{
    /// <summary>
    ///  Represents a TorririxLog file.
    /// </summary>
    public class TorririxLog
    {
        public const int DEFAULT_LOG_SIZE = 10 * 1024 * 1024;
        public const int DEFAULT_LOG_ARCHIVE_COUNT = 10;

        private readonly object logLock = new object();

        private volatile bool runLogThread = false;

        private readonly List<byte[]> logEntries = new List<byte[]>();

        private Thread writeThread;



        /// <summary>
        /// Represents the full path of the log folder.
        /// </summary>
        private string _logFolder;

        /// <summary>
        /// Represents the full path of the log folder.
        /// </summary>
        public string LogFolder
        {
            get { return _logFolder; }
            set { _logFolder = value; }
        }

        /// <summary>
        /// Represents the name of the log file
        /// </summary>
        private string _logName;
       
        /// <summary>
        /// Represents the name of the log file
        /// </summary>
        public string LogName
        {
            get { return _logName; }
            set { _logName = value; }
        }

        /// <summary>
        /// Represents the maximum size in bytes of the log file
        /// </summary>
        private int _logSize;

        /// <summary>
        /// Represents the maximum size in bytes of the log file
        /// </summary>
        public int LogSizeBytes
        {
            get { return _logSize; }
            set { _logSize = value; }
        }

        /// <summary>
        /// Represents how many rotated logs should be needed
        /// </summary>
        private int _logArchiveCount;

        /// <summary>
        /// Represents how many rotated logs should be needed
        /// </summary>
        public int LogArchiveCount
        {
            get { return _logArchiveCount; }
            set { _logArchiveCount = value; }
        }

        /// <summary>
        /// Creates a new TorririxLog 
        /// </summary>
        /// <param name="logFolder">Where the log should be created</param>
        /// <param name="logName">What its name should be</param>
        /// <param name="logSize">How Big the logfile should be</param>
        /// <param name="logArchiveCount">How many archived versions of the logfile should be kept</param>
        protected TorririxLog(string logFolder, string logName, int logSize = DEFAULT_LOG_SIZE, int logArchiveCount = DEFAULT_LOG_ARCHIVE_COUNT)
        {
            LogFolder = logFolder;
            LogName = logName;
            LogSizeBytes = logSize;
            LogArchiveCount = logArchiveCount;

            EnsureFoldersExist();
            CheckLogIntegrity();
        }

        /// <summary>
        /// Logs an entry to the log - thread safe
        /// </summary>
        /// <param name="record">The byte record to add to the log file</param>
        protected void Log(byte[] record)
        {
            // Producer side: the entry is queued and the writer thread is woken, so the caller
            // never touches the file.
            lock (logEntries)
            {
                logEntries.Add(record);
                Monitor.Pulse(logEntries);
            }
        }

        /// <summary>
        /// Stops the logging - thread safe
        /// </summary>
        public void Stop()
        {
            // The flag is cleared before the pulse, so a writer woken from Wait sees false and
            // leaves its loop. Entries still queued at that point are not written.
            runLogThread = false;
            lock (logEntries)
            {
                Monitor.Pulse(logEntries);
            }
        }

        /// <summary>
        /// Starts the log thread up
        /// </summary>
        public void Start()
        {
            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_LOG])
                TorririxDebug.GetInstance()
                    .LogLine(DebugLvl.TORRIRIX_LOG, "Starting Logging for {0}", Path.Combine(LogFolder, LogName));

            runLogThread = true;
            // A background thread does not keep the process alive, so entries still queued at
            // process exit are lost unless Stop has been called and the queue has drained.
            writeThread = new Thread(LogWriter) {IsBackground = true, Priority = ThreadPriority.BelowNormal};
            writeThread.Start();
        }


        /// <summary>
        /// Thread method for log thread that writes out the logs
        /// </summary>
        private void LogWriter()
        {
            var localLogEntries = new List<byte[]>();
            while (runLogThread)
            {
                // Recreated on each pass so the writer keeps working if the folder is deleted
                // while the service runs.
                EnsureFoldersExist();
                lock (logEntries)
                {
                    // Waits only when the queue is empty and no Stop has come; a Pulse sent while
                    // the writer was busy is not lost, because both checks come first under the
                    // lock that Stop pulses under.
                    if (logEntries.Count == 0 && runLogThread)
                    {
                        // Wait until we are asked to wake up
                        Monitor.Wait(logEntries);
                    }

                    // After Wait returns the queue can still be empty, either from a Stop pulse or
                    // a spurious wake, so it is checked again.
                    if (logEntries.Count > 0)
                    {
                        // Copies and clears under the lock so producers are blocked only for the
                        // swap, not during file I/O.
                        localLogEntries = new List<byte[]>(logEntries);
                        logEntries.Clear();
                    }
                    else
                    {
                        // Spurious wake ups happen...
                        continue;
                    }
                }

                // Write out our accumulated entries.
                if (localLogEntries.Count > 0)
                {
                    // We have some entries to send to the log file that we should lock down.
                    lock (logLock)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_LOG])
                            TorririxDebug.GetInstance()
                                .LogLine(DebugLvl.TORRIRIX_LOG, "Logging for {0} writing {1} entries.", LogName,
                                    localLogEntries.Count);

                        // Appends to the base file; records are concatenated as raw bytes with no
                        // separators added.
                        using (var write = new FileStream(Path.Combine(LogFolder, LogName), FileMode.Append))
                        {
                            foreach (var record in localLogEntries) write.Write(record, 0, record.Length);
                        }

                        // Runs inside logLock so rotation never overlaps ReadAllLogs or
                        // ClearAllLogs.
                        CheckArchiveLogFile();
                    }
                }
            }
        }


        /// <summary>
        /// Ensures that the Log folder structure exists as defined in the config - Will create
        /// them if necessary.
        /// </summary>
        public void EnsureFoldersExist()
        {
            if (!Directory.Exists(LogFolder))
            {
                Directory.CreateDirectory(LogFolder);
            }
        }

        /// <summary>
        /// Checks the integrity of the xml logs - any log file that cannot be read as valid xml
        /// is deleted
        /// </summary>
        public virtual void CheckLogIntegrity()
        {
            // The prefix pattern also matches the rotated "-guid" archives, so every one of them
            // is checked too.
            var files = Directory.GetFiles(LogFolder, LogName + "*");
            foreach (var file in files)
            {
                if (!CheckLogFile(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                            TorririxDebug.GetInstance()
                                .LogLine(DebugLvl.TORRIRIX_ERR, "Could not delete bad log file {0}", file);
                    }
                }
            }
        }

        /// <summary>
        /// Checks a given log file - attempts to read the whole log file in - Returns false if the file
        /// is invalid - and thus needs it to be deleted to prevent cascade effect - adds nothing to the given file
        /// </summary>
        /// <param name="logFilePath">The log file to check</param>
        private bool CheckLogFile(string logFilePath)
        {

            var readstream = new MemoryStream();
            var twriter = new StreamWriter(readstream);
            // Log files hold a run of XML fragments with no single root, so the content is wrapped
            // in a synthetic <xml> element to make one parseable document.
            twriter.WriteLine("<xml>");
            twriter.Flush();
            var buff = new byte[4096];
            int length;
            // An I/O error here, for example a file that is locked, is not caught and escapes to
            // the constructor.
            using (var rstream = new FileStream(logFilePath, FileMode.Open))
            {
                while ((length = rstream.Read(buff, 0, buff.Length)) != 0)
                {
                    readstream.Write(buff, 0, length);
                }
            }
            readstream.Flush();
            twriter.Write("</xml>");
            twriter.Flush();

            readstream.Position = 0;
            var reader = new XmlTextReader(readstream);
            // With no resolver, DTDs and external entities in a log are not fetched while it is
            // parsed.
            reader.XmlResolver = null;
            try
            {
                while (reader.Read())
                {
                }
            }
            catch (Exception e)
            {
                // If we dont get an exception when trying to read the thing, then its fine.
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    TorririxDebug.GetInstance()
                        .LogLine(DebugLvl.TORRIRIX_ERR, "Error found in Log! {0}\r\n{1}  ", logFilePath, e);
                // if we get an exception then the thing is unreadable.
                return false;
            }
            // Reached only if the whole wrapped document parsed; any parse error means the file
            // gets deleted.
            return true;
        }

        /// <summary>
        /// Returns whether or not it has any logs
        /// </summary>
        public bool LogsExist()
        {
            if (Directory.Exists(LogFolder))
            {
                var files = Directory.GetFiles(LogFolder, LogName + "*");
                return files.Any();
            }
            return false;
        }

        /// <summary>
        /// Checks if the log needs to be archived and does it if so.
        /// </summary>
        private void CheckArchiveLogFile()
        {
            var baseLogFile = Path.Combine(LogFolder, LogName);
            if (File.Exists(baseLogFile))
            {
                var logInfo = new FileInfo(baseLogFile);
                if (logInfo.Length >= LogSizeBytes)
                {
                    // A GUID suffix keeps archive names unique, so the file age used for pruning
                    // comes from CreationTimeUtc rather than from the name.
                    var newLogFile = baseLogFile + "-" + Guid.NewGuid();
                    File.Move(baseLogFile, newLogFile);
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_LOG])
                        TorririxDebug.GetInstance()
                            .LogLine(DebugLvl.TORRIRIX_LOG, "Archiving Log File {0} to {1}", baseLogFile, newLogFile);
                    // Now work out if we need to clean up the old logs or not.
                    var logFiles = Directory.GetFiles(LogFolder, LogName + "*");
                    // The count includes the new archive. With LogArchiveCount = 10 and 10
                    // matching files, the oldest is removed, and at most one file per rotation.
                    if (logFiles.Length >= LogArchiveCount)
                    {
                        long earliestDate = long.MaxValue;
                        var deleteThis = string.Empty;
                        foreach (var file in logFiles)
                        {
                            var fileInfo = new FileInfo(file);
                            if (fileInfo.CreationTimeUtc.Ticks < earliestDate)
                            {
                                earliestDate = fileInfo.CreationTimeUtc.Ticks;
                                deleteThis = file;
                            }
                        }

                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_LOG])
                            TorririxDebug.GetInstance()
                                .LogLine(DebugLvl.TORRIRIX_LOG,
                                    "The TORRIRIX Log has reached it's limit of {0} files.  Deleting earliset {1}",
                                    LogArchiveCount, deleteThis);
                        // Stays empty only if no file reported a creation time earlier than
                        // long.MaxValue.
                        if (!deleteThis.Equals(string.Empty))
                            File.Delete(deleteThis);
                    }
                }
            }
        }

        /// <summary>
        /// Reads out all the logs onto the given outstream - does not clear the logs (See ClearAllLogs)
        /// </summary>
        /// <param name="outStream">The outstream to output to.</param>
        public virtual void ReadAllLogs(Stream outStream)
        {
            // Holds logLock so the writer cannot append or rotate partway through the export; new
            // entries keep queuing in memory meanwhile.
            lock (logLock)
            {
                var logFiles = Directory.GetFiles(LogFolder, LogName + "*");
                var logFileInfos = logFiles.Select(logFile => new FileInfo(logFile)).ToList();
                // Oldest first, so the output comes out in roughly chronological order; the live
                // base file is normally the newest.
                logFileInfos.Sort((x, y) => x.CreationTimeUtc.CompareTo(y.CreationTimeUtc));
                var buff = new byte[4096];
                foreach (var fileInfo in logFileInfos)
                {
                    using (var read = new FileStream(fileInfo.FullName, FileMode.Open))
                    {
                        int length;
                        while ((length = read.Read(buff, 0, buff.Length)) != 0)
                        {
                            outStream.Write(buff, 0, length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all the logs from the torririx log folder
        /// </summary>
        public virtual void ClearAllLogs()
        {
            // Under logLock so no file is being written or rotated while it is deleted. A failed
            // delete is logged and the loop moves on to the next file.
            lock (logLock)
            {
                var logFiles = Directory.GetFiles(LogFolder, LogName + "*");
                foreach (var file in logFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                            TorririxDebug.GetInstance()
                                .LogLine(DebugLvl.TORRIRIX_ERR, "Could not delete a log file! {0}\r\n{1}", file, e);
                    }
                }
            }
        }
    }
}
