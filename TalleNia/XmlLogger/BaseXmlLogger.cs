using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using TorririxConfigurationLib.Logging;
using TalleNia.Util;
using System.Collections.Generic;

namespace TalleNia.XmlLogger
{
	/// <summary>
	/// Class for saving elements generated internally by the TalleNia software.
	/// </summary>
	public abstract class BaseXmlLogger
	{
		private const int DEFAULT_ELEMENTS_TO_PROCESS = 100;
		private const int DEFAULT_ELEMENTS_THREAD_SLEEP = 1;
		private const int DEFAULT_PENDING_SAVE_INTERVAL_IN_MILLISECONDS = 500;
		private const int DEFAULT_SAVE_INTERVAL_IN_SECONDS = 300; //5 minutes
		private const int DEFAULT_HOUR_TO_RUN_SAVE = -1; //-1 = run any time, otherwise run after this many hours has elapsed since the day began (12:00 AM)

		private int elementsToProcess = DEFAULT_ELEMENTS_TO_PROCESS;
		private int numberOfElementsProcessed = 0;
		private DateTime logSavedTimestamp = DateTime.MinValue;
		private DateTime logPendingSavedTimestamp = DateTime.MinValue;
		private int saveIntervalInSeconds = DEFAULT_SAVE_INTERVAL_IN_SECONDS;
		private int hourToRunSave = DEFAULT_HOUR_TO_RUN_SAVE;
		private bool isNewPendingItems = false;
		private bool isLogSaveRunning = false;
		private int elementsThreadSleep = DEFAULT_ELEMENTS_THREAD_SLEEP;

		private Queue<TorririxXmlElement> pendingItems = new Queue<TorririxXmlElement>();
		private TorririxDebug debug = TorririxDebug.GetInstance();
		private bool isMarkedForDeletion = false;
		/// <summary>
		/// Set by Start and cleared by Shutdown; ElementWorker leaves its loop once this turns
		/// false, and a blocking SaveDocument stops waiting for its copy to finish.
		/// </summary>
		private bool isRunning = false;
		private bool outputPendingStopWatchValues = false;
		private bool outputDocumentStopWatchValues = false;
		private System.Diagnostics.Stopwatch swSavePending = new System.Diagnostics.Stopwatch();
		private System.Diagnostics.Stopwatch swSaveDocument = new System.Diagnostics.Stopwatch();

		private readonly string LogFileLocationFormat;
		private readonly string XmlRootName;
		private readonly DebugLvl DebugLevel;

		public delegate void OnEventDelegate(TorririxXmlElement element);
		public event OnEventDelegate OnEvent = delegate { };

		/// <summary>
		/// Returns standard log file location
		/// </summary>
		private string LogFileLocation
		{
			get
			{
				// The format holds one "{0}" slot; filling it with a suffix gives the sibling file
				// paths. For example "C:\Logs\Calls{0}.xml" gives "C:\Logs\Calls.xml" here and
				// "C:\Logs\Calls.pending.xml" for the pending file.
				return String.Format(LogFileLocationFormat, String.Empty);
			}
		}

		/// <summary>
		/// Returns location to 'saving' log file location
		/// </summary>
		private string LogSavingFileLocation
		{
			get
			{
				return String.Format(LogFileLocationFormat, ".saving");
			}
		}

		/// <summary>
		/// Returns location to 'pending' log file location
		/// </summary>
		private string LogPendingFileLocation
		{
			get
			{
				return String.Format(LogFileLocationFormat, ".pending");
			}
		}

		/// <summary>
		/// Returns location to 'pending' log file location for when we copy it over for saving
		/// </summary>
		private string LogPendingSavingFileLocation
		{
			get
			{
				return String.Format(LogFileLocationFormat, ".pending.saving");
			}
		}

		/// <summary>
		/// Returns location to 'downloading' log file location
		/// </summary>
		private string LogDownloadingFileLocation
		{
			get
			{
				return String.Format(LogFileLocationFormat, ".downloading");
			}
		}

		/// <summary>
		/// Returns portion of file containing only xml, for saving items that will be streamed in 
		/// </summary>
		private string XmlRootElementBeginTag
		{
			get
			{
				return String.Format("<{0}>", XmlRootName);
			}
		}

		/// <summary>
		/// Returns portion of file containing only xml, for finishing a file save 
		/// </summary>
		private string XmlRootElementEndTag
		{
			get
			{
				return String.Format("</{0}>", XmlRootName);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseXmlLogger"/> class.
		/// </summary>
		/// <param name="fileLocation">The file location.</param>
		/// <param name="xmlRootName">The name of the root element in the xml</param>
		/// <param name="debugLevel">The lvl of debug output to write to the console.</param>
		protected BaseXmlLogger(string fileLocation, string xmlRootName, DebugLvl debugLevel)
		{
			// SetupFileLocation makes sure the path holds a "{0}" slot, so every String.Format in
			// the path properties has somewhere to put its suffix.
			LogFileLocationFormat = SetupFileLocation(fileLocation);
			XmlRootName = xmlRootName;

			DebugLevel = debugLevel;
		}

		/// <summary>
		/// Starts this instance.
		/// </summary>
		public void Start()
		{
			if (!isRunning)
			{
				isRunning = true;

				// Startup runs on its own thread because XmlFileCheck can merge a large pending
				// file, and that should not block the caller of Start.
				Thread startupThread = new Thread(initialize);
				startupThread.Start();
			}
			else
			{
				debug.LogLine(DebugLevel, "Warning! Start() was called while logger was already running.");
			}
		}

		/// <summary>
		/// Initializes saving of log element thread
		/// </summary>
		private void initialize()
		{
			XmlFileCheck();

			Thread th = new Thread(ElementWorker);
			th.Start();
		}

		/// <summary>
		/// Checks if processing element should be throttled, by checking if processed number of elements exceeds actual number of elements needed to process.
		/// If exceeds, causes thread to sleep for designated time.
		/// </summary>
		private void CheckElementSleep()
		{
			// Pauses the calling thread for elementsThreadSleep ms once more than
			// elementsToProcess elements have been handled. With the defaults of 100 and 1, that
			// is a 1 ms sleep after every 101 elements.
			if ((++numberOfElementsProcessed) > elementsToProcess)
			{
				numberOfElementsProcessed = 0;
				Thread.Sleep(elementsThreadSleep);
			}
		}

		/// <summary>
		/// Performs the log xml file verification.
		/// </summary>
		private void XmlFileCheck()
		{
			// The startup merge allows 10000 elements between sleeps so that a large backlog is
			// cleared quickly. The per-batch limit goes back to the default afterwards.
			elementsToProcess = 10000;
			SaveDocument(true, false);
			elementsToProcess = DEFAULT_ELEMENTS_TO_PROCESS;
		}

		private List<TorririxXmlElement> recentEvents = new List<TorririxXmlElement>();

		/// <summary>
		/// Logs the item.
		/// </summary>
		/// <param name="element">The element.</param>
		protected void LogItem(TorririxXmlElement element)
		{
			lock (this.recentEvents)
			{
				this.recentEvents.Add(element);
				// recentEvents keeps only the newest 100 elements. When a 101st arrives,
				// RemoveRange drops the oldest one.
				if (this.recentEvents.Count > DEFAULT_ELEMENTS_TO_PROCESS)
				{
					this.recentEvents.RemoveRange(0, this.recentEvents.Count - DEFAULT_ELEMENTS_TO_PROCESS);
				}
			}

			// Subscribers are called on the thread that called LogItem and before the element is
			// queued. If a handler throws, the element never reaches the file.
			OnEvent(element);

			lock (pendingItems)
			{
				if (!swSavePending.IsRunning && outputPendingStopWatchValues)
				{
					swSavePending.Restart();
				}

				pendingItems.Enqueue(element);
				// Wakes ElementWorker from either of its Monitor.Wait calls, so it can pick up new
				// items without waiting out the full interval.
				Monitor.PulseAll(pendingItems);
			}
		}

		/// <summary>
		/// Deletes the log.
		/// </summary>
		public void DeleteLog()
		{
			// Deletion only sets a flag. ElementWorker removes the file on a later pass when no
			// main save is running, and CopyXmlElements stops copying once it sees the flag.
			isMarkedForDeletion = true;
		}

		/// <summary>
		/// Writes the log file to stream.
		/// </summary>
		public void WriteLogFileToStream(Stream s)
		{
			//Wait until in-progress save is completed for consistent/correct copy
			while (isLogSaveRunning)
			{
				Thread.Sleep(1000);
			}

			if (File.Exists(LogFileLocation))
			{
				//Create "downloading" temp file to ensure unlocked file for saving
				File.Copy(LogFileLocation, LogDownloadingFileLocation, true);
				Stream fileToDownload = File.OpenRead(LogDownloadingFileLocation);

				//Copy to provided stream
				try
				{ 
					fileToDownload.CopyTo(s); 
				}
				finally
				{
					fileToDownload.Close();
					//Delete temp file, even where the copy failed
					File.Delete(LogDownloadingFileLocation);
				}
			}
		}

		/// <summary>
		/// Returns calculated file size of log in megabytes
		/// </summary>
		public double GetLogFileSize()
		{
			double fileSize = 0;

			//Wait until in-progress save is completed for consistent/correct copy
			while (isLogSaveRunning)
			{
				Thread.Sleep(1000);
			}

			if (File.Exists(LogFileLocation)) 
			{
				FileInfo log = new FileInfo(LogFileLocation);
				// Converts bytes to MB and rounds to two places. For example, 5,242,880 bytes
				// gives 5.0 and 1,572,864 bytes gives 1.5.
				fileSize = Math.Round(log.Length / 1024.0 / 1024.0, 2);
			}

			return fileSize;
		}

		private volatile bool pause = false;

		/// <summary>
		/// Pause saving of log while flushing all pending items to log
		/// </summary>
		public void Pause()
		{
			// Holding the lock keeps ElementWorker from writing to the pending file while Pause
			// flushes it into the main log.
			lock (pendingItems)
			{
				pause = true;

				if (!isLogSaveRunning)
				{
					// Merges the pending file into the main log now, while the lock is held, so
					// the main log is up to date when Pause returns.
					SaveDocument(true, false);
				}
				else
				{
					while (isLogSaveRunning)
					{
						Thread.Sleep(10);
					}
				}
			}
		}

		/// <summary>
		/// Resume saving of log
		/// </summary>
		public void Resume()
		{
			lock (pendingItems)
			{
				pause = false;
				Monitor.PulseAll(pendingItems);
			}
		}

		/// <summary>
		/// Worker that performs the actual saving of the log xml file.
		/// </summary>
		private void ElementWorker()
		{
			List<TorririxXmlElement> savingQueue;

			while (isRunning)
			{
				savingQueue = null;

				lock (pendingItems)
				{
					while (pause)
					{
						// Waits until Resume pulses. A pulse from LogItem also wakes this wait, and
						// the loop then waits again, so no pass runs while the logger is paused.
						Monitor.Wait(pendingItems);
					}

					// Items are written at most once per 500 ms. Anything that arrives sooner
					// stays queued for a later batch.
					if (pendingItems.Count > 0 && (DateTime.UtcNow - logPendingSavedTimestamp).TotalMilliseconds > DEFAULT_PENDING_SAVE_INTERVAL_IN_MILLISECONDS)
					{
						savingQueue = pendingItems.ToList();
						pendingItems.Clear();
					}
					else
					{
						Monitor.Wait(pendingItems, DEFAULT_PENDING_SAVE_INTERVAL_IN_MILLISECONDS);
						//Monitor pulsed upon new item being enqueued
					}

					if (savingQueue != null)
					{
						// The pending file is written while the lock is held, so this write and
						// the File.Move in SaveDocument never overlap.
						SavePendingElements(savingQueue);
						isNewPendingItems = true;
						logPendingSavedTimestamp = DateTime.UtcNow;

						if (outputPendingStopWatchValues)
						{
							swSavePending.Stop();
							debug.LogLine(DebugLevel, "Time to save pending items {0} ms", swSavePending.ElapsedMilliseconds);
						}
					}
				}

				if (isMarkedForDeletion && !isLogSaveRunning)
				{
					isMarkedForDeletion = false;
					try
					{
						File.Delete(LogFileLocation);
					}
					catch (Exception ex)
					{
						if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
						{
							TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error deleting log. {0}", ex);
						}
					}
				}
				// Decided under the lock that Pause holds, so a main save never starts beside the
				// merge that Pause runs, nor while the logger is paused.
				lock (pendingItems)
				if (isNewPendingItems && !isLogSaveRunning && !pause)
				{
					if ((DateTime.UtcNow - logSavedTimestamp).TotalSeconds > saveIntervalInSeconds)
					{
						// A non-default hourToRunSave only allows a main save after that UTC hour
						// and at least one day after the last one. The 300 s interval check above
						// still applies.
						if (hourToRunSave == -1 || (DateTime.UtcNow.Hour > hourToRunSave && (DateTime.UtcNow - logSavedTimestamp).TotalDays >= 1))
						{
							isNewPendingItems = false;
							// Set before the thread starts, so the next loop pass cannot start a
							// second save that overlaps this one.
							isLogSaveRunning = true;

							if (!swSaveDocument.IsRunning && outputDocumentStopWatchValues)
							{
								swSaveDocument.Restart();
							}

							new Thread(() =>
							{
								SaveDocument(true, false);
								isLogSaveRunning = false;

								if (outputDocumentStopWatchValues)
								{
									swSaveDocument.Stop();
									debug.LogLine(DebugLevel, "Time to save log {0} ms", swSaveDocument.ElapsedMilliseconds);
								}
							}) { IsBackground = true }.Start();
						}
					}
				}
			}
		}

		/// <summary>
		/// Saves the pending elements to the XmlFile.
		/// </summary>
		/// <param name="items">The items.</param>
		private void SavePendingElements(List<TorririxXmlElement> items)
		{
			// A new pending file gets the XML declaration and an opening root tag but no closing
			// tag. Later batches are appended as raw lines, and SaveDocument adds the closing tag
			// before merging.
			if (!File.Exists(LogPendingFileLocation))
			{
				using (XmlWriter pendingWriter = new XmlTextWriter(LogPendingFileLocation, System.Text.Encoding.UTF8))
				{
					pendingWriter.WriteStartDocument();
					pendingWriter.WriteWhitespace("\n");
					pendingWriter.WriteRaw(XmlRootElementBeginTag); //write root element without an ending tag
					pendingWriter.WriteWhitespace("\n");
					pendingWriter.Flush();
				}
			}

			try
			{
				//Check file size is below threshold (100MB) to be saved
				FileInfo fileInfo = new FileInfo(LogPendingFileLocation);

				// 104857600 bytes is 100 MB. Once the pending file reaches that size, new batches
				// are dropped without any log message.
				if (fileInfo.Length < 104857600)
				{
					using (TextWriter writer = new StreamWriter(LogPendingFileLocation, true))
					{
						items.ForEach(item =>
						{
							writer.WriteLine(item.GetXmlElement().ToString());

							//Give some time back to the rest of the application
							CheckElementSleep();
						});
					}
				}
			}
			catch (Exception ex)
			{
				if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
				{
					TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error saving pending items. {0}", ex);
				}
			}
		}

		/// <summary>
		/// Moves pending log xml elements into 'big' log file and signals background thread to save log file to disk.
		/// </summary>
		/// <param name="isWaitForSaveComplete">If true, allow access without a race condition on isLogSaving?.</param>
		private void SaveDocument(bool isWaitForSaveComplete, bool isRetryPreviousSave = false)
		{
			if (!isRetryPreviousSave)
			{
				//If when check to see if 'saving' pending exists means that we had a problem previously saving it and we need to retry (copies over again)
				//the below regular section of code will not run because the filename would already exist, so we pop it back out here to retry
				if (File.Exists(LogPendingSavingFileLocation))
				{
					// A ".pending.saving" file left from an earlier failed merge is merged on its
					// own first. Otherwise the move below is skipped for as long as that file
					// exists.
					SaveDocument(true, true);
				}

				if (!File.Exists(LogPendingSavingFileLocation) && File.Exists(LogPendingFileLocation))
				{
					lock (pendingItems)
					{
						//Move 'pending' file to 'saving' pending file
						File.Move(LogPendingFileLocation, LogPendingSavingFileLocation);
					}

					//Add root ending tag '</Root>'
					File.AppendAllText(LogPendingSavingFileLocation, XmlRootElementEndTag);
				}
			}

			new Thread(() =>
			{
				SaveDocument();
				// The lambda captures this parameter, so setting it to false ends the wait loop
				// below.
				isWaitForSaveComplete = false;
			}) { IsBackground = true }.Start();

			while (isWaitForSaveComplete && isRunning)
			{
				Thread.Sleep(250);
			}

			// This is set even when the merge failed or the wait ended because isRunning went
			// false, so the next main save is still delayed by the full interval.
			logSavedTimestamp = DateTime.UtcNow;
		}

		/// <summary>
		/// Saves document
		/// </summary>
		private void SaveDocument()
		{
			try
			{
				long fileSize = 0, pendingFileSize = 0;

				if (File.Exists(LogFileLocation))
				{
					fileSize = new FileInfo(LogFileLocation).Length;
				}

				if (File.Exists(LogPendingSavingFileLocation))
				{
					pendingFileSize = new FileInfo(LogPendingSavingFileLocation).Length;
				}

				long totalFileSize = fileSize + pendingFileSize;

				// The merged log is built in ".saving" first. The main log is replaced only after
				// the whole write succeeds, so an exception leaves the old log and the
				// ".pending.saving" file in place.
				using (XmlTextWriter writer = new XmlTextWriter(File.Create(LogSavingFileLocation), System.Text.Encoding.UTF8))
				{
					writer.Formatting = Formatting.Indented;

					writer.WriteStartDocument();
					writer.WriteStartElement(XmlRootName);
					writer.WriteWhitespace("\n");

					//Copy existing log into new log
					if (fileSize > 0)
					{
						// The returned size shrinks by every element that was skipped, and the
						// pending copy below uses that smaller figure.
						totalFileSize = CopyXmlElements(writer, LogFileLocation, totalFileSize);
					}

					//Copy pending items log into new log
					if (pendingFileSize > 0)
					{
						CopyXmlElements(writer, LogPendingSavingFileLocation, totalFileSize);
					}

					writer.WriteEndElement();
					writer.WriteEndDocument();
					writer.Flush();
				}

				// This order matters. If the move fails, the ".pending.saving" file is not
				// deleted, and the next SaveDocument retries it.
				File.Delete(LogFileLocation);
				File.Move(LogSavingFileLocation, LogFileLocation);
				File.Delete(LogPendingSavingFileLocation);
			}
			catch (Exception ex)
			{
				if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
				{
					TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error saving log. {0}", ex);
				}
			}
		}

		/// <summary>
		/// Copies the valid xml elements to a supplied xml writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="fromFile">Location to copy elements from.</param>
		/// <param name="fileSize">Size of log (may not be a copy dependent on supplied parameters).</param>
		private long CopyXmlElements(XmlWriter writer, string fromFile, long fileSize)
		{
			//Copy the elements of fromFile into the new log
			XmlException xmlException = null;
			int lastLineNumberRead = 0;

			using (XmlTextReader reader = new XmlTextReader(System.IO.File.Open(fromFile, System.IO.FileMode.Open)))
			{
				while (!reader.EOF)
				{
					try
					{
						reader.Read();

						// The root element is skipped so that only its children are copied into
						// the new root.
						if (reader.NodeType == XmlNodeType.Element && reader.Name != XmlRootName) //Seem to get an initial element of the same name, so double check
						{
							// Once the combined size reaches 100 MB, elements are dropped from the
							// front, starting with the oldest. Each dropped element reduces
							// fileSize by its string length. For example, 104,857,700 minus a
							// 150-character element gives 104,857,550, and copying starts again
							// after that element.
							if (fileSize < 104857600) //Check file size is below threshold (100MB) to be saved
							{
								writer.WriteNode(reader, false);
								writer.WriteWhitespace("\n");
							}
							else
							{
								XElement xml = XElement.Load(reader.ReadSubtree());
								fileSize -= xml.ToString().Length;
							}

							// This line number is where the source dump starts if the XML turns
							// out to be invalid.
							lastLineNumberRead = reader.LineNumber;
						}
					}
					catch (XmlException ex)
					{
						//EOF tripped somewhere
						xmlException = ex;
						break;
					}
					catch (OutOfMemoryException ex)
					{
						//System ran out of memory trying to write/read...not much to do here but give memory back to system
						debug.LogLine(DebugLevel, "An out of memory exception occurred while reading from file {0} - Exception: {1}", fromFile, ex.ToString());
						// A partial copy must not replace the log: SaveDocument keeps the old log
						// and the pending file for the next save
						throw;
					}

					CheckElementSleep();

					if (isMarkedForDeletion)
					{
						break;
					}
				}
			}

			//Output invalid XML in format of [X]: [BLANK SPACE] [XML] to line up wording and easier debugging
			if (xmlException != null)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				List<string> lines = File.ReadAllLines(fromFile).ToList();
				// Drops the lines that were already read, so the debug output shows only the part
				// that could not be parsed, numbered from lastLineNumberRead + 1.
				lines.RemoveRange(0, lastLineNumberRead);
				lines.ForEach(row =>
				{
					sb.AppendFormat("{0,5}: ", ++lastLineNumberRead);
					sb.AppendLine(row);

					//Give some time back to the rest of the application
					CheckElementSleep();
				});

				debug.LogLine(this.DebugLevel, "Invalid XML Detected.\r\n{0}\r\nInvalid XML Source: \r\n{1}", xmlException, sb);
			}

			return fileSize;
		}

		/// <summary>
		/// Sets up the file location.
		/// </summary>
		/// <param name="fileLocation">The file location.</param>
		private static string SetupFileLocation(string fileLocation)
		{
			string logFile = Path.GetFileName(fileLocation);
			string logFolder = Path.GetDirectoryName(fileLocation);

			// A bare file name has no folder part to create
			if (logFolder != string.Empty && !Directory.Exists(logFolder))
			{
				Directory.CreateDirectory(logFolder);
			}

			if (!logFile.Contains("{0}"))
			{
				// For example, "Calls.xml" becomes "Calls{0}.xml" and "Calls" becomes "Calls{0}".
				// Replace changes every ".xml" in the name, not only the one at the end.
				if (!logFile.EndsWith(".xml"))
				{
					logFile += "{0}";
				}
				else
				{
					logFile = logFile.Replace(".xml", "{0}.xml");
				}
			}

			return Path.Combine(logFolder, logFile);
		}

		/// <summary>
		/// Shutdowns this instance.
		/// </summary>
		public void Shutdown()
		{
			if (isRunning)
			{
				//Spin up to a second to let the pending queue empty out to save module - so it doesn't cut off prematurely with some discarded events...
				DateTime started = DateTime.UtcNow;

				// Waits for at most 1000 ms. Items still queued after that are not written by this
				// logger, and the wait stops early once the queue is empty, before the last batch
				// reaches disk.
				while (pendingItems.Count > 0 && (DateTime.UtcNow - started).TotalMilliseconds < 1000)
				{
					Thread.Sleep(25);
				}

				isRunning = false;
			}
			else
			{
				debug.LogLine(DebugLevel, "Warning! Shutdown() was called while logger was not running.");
			}
		}

		public List<TorririxXmlElement> GetRecentEntries()
		{
			List<TorririxXmlElement> elements = new List<TorririxXmlElement>();

			lock (this.recentEvents)
			{
				// Returns a copy, so callers can go through it while LogItem keeps changing
				// recentEvents.
				elements.AddRange(recentEvents);
			}

			return elements;
		}
	}
}
