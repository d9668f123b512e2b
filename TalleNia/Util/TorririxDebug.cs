/*
 * Provides a process-wide debug console: `TorririxDebug` decides per level whether a line is
 * logged, writes lines through a shared `DebugWriter`, and runs the text commands that operators
 * type. Logging is gated by the master `IsOn` flag and a 128-bit level mask, except
 * `TORRIRIX_ERR`, which is always on and is also copied to the error log. `ParseDebugCommand`
 * reads the first space-separated word and either shows state, changes configuration, controls
 * logging, or starts helper processes. `DebugOutputTcp` is a `TextWriter` that listens on TCP,
 * logs clients in with a user name and password, sends written text to every logged-in client, and
 * passes each completed input line to `ParseDebugCommand`. The debug file writer and any TCP
 * writer reach the output through the `registeredOutputs` list kept on `debugWriter`, guarded by a
 * lock on that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Collections;
using TorririxConfigurationLib;
using TorririxConfigurationLib.Logging;
using TorririxConfigurationLib.Logging.EventLogs;
using TalleNia.XmlLogger;
using TalleNia.TorririxPipes;
using TalleNia.TorririxPipes.Messages;
using System.Net.NetworkInformation;

namespace TalleNia.Util
{
    /// <summary>
    /// File for debugging
    /// </summary>
    public class TorririxDebug
    {
        /// <summary>
        /// Size of the level mask and of the array that `GetDebugLevels` returns, and the upper
        /// bound for numeric `d` commands, so a level value must be below 128.
        /// </summary>
        private const int DEBUG_LEVEL_COUNT = 128;

        /// <summary>
        /// The lone shared instance. It is created lazily by `GetInstance`, and the constructor is
        /// private so it cannot be built elsewhere.
        /// </summary>
        private static TorririxDebug instance;

        /// <summary>
        /// Master switch read by both indexers. While it is false, every level reads as off except
        /// `TORRIRIX_ERR`, although bits can still be set.
        /// </summary>
        private bool is_on = false;

        /// <summary>
        /// One bit per level, indexed by the integer value of `DebugLvl` or by a raw number. It
        /// starts with all bits false.
        /// </summary>
        private BitArray debugLevel = new BitArray(DEBUG_LEVEL_COUNT);

        /// <summary>
        /// Readonly and initialised here, so the null checks in `Log` and `LogLine` always pass.
        /// Its `registeredOutputs` list is the set of writers touched by `RegisterOutput`,
        /// `UnregisterOutput` and `UnregisterAllOutputs`.
        /// </summary>
        private readonly DebugWriter debugWriter = new DebugWriter();

        /// <summary>
        /// Non-null only between `StartDebugFileWriter` and `StopDebugFileWriter`. This is the same
        /// object that is added to and removed from `registeredOutputs`.
        /// </summary>
        private TextWriter debugFileWriter = null;

        /// <summary>
        /// Set and cleared only by the `save debug on/off` command, which uses it to skip a
        /// repeated start or stop.
        /// </summary>
        private Boolean isSaveDebugToFileEnabled = false;

        /// <summary>
        /// Singleton constructor
        /// </summary>
        private TorririxDebug()
        {
        }

        /// <summary>
        /// Singleton instancing, creates instance if doesn't already exist
        /// </summary>
        /// <returns></returns>
        public static TorririxDebug GetInstance()
        {
            // The instance is made on the first call and the same object is returned on every
            // later call.
            if (instance == null)
            {
                instance = new TorririxDebug();
            }
            return instance;
        }

        /// <summary>
        /// Copies the raw mask bits, so the result ignores `IsOn` and the forced `TORRIRIX_ERR`
        /// rule that the indexers apply.
        /// </summary>
        public bool[] GetDebugLevels()
        {
            bool[] levels = new bool[DEBUG_LEVEL_COUNT];

            // `debugLevel.Count` equals `DEBUG_LEVEL_COUNT`, so the loop fills the whole returned
            // array.
            for (int i = 0; i < debugLevel.Count; i++)
            {
                levels[i] = debugLevel[i];
            }

            return levels;
        }

        /// <summary>
        /// Gets and sets the flag for if debugging is on, constructor
        /// initializes this to false
        /// </summary>
        public bool IsOn
        {
            get { return is_on; }
            set { is_on = value; }
        }

        /// <summary>
        /// Gets if the save to file is enabled or not
        /// </summary>
        public bool IsSaveDebugToFileEnabled
        {
            get { return isSaveDebugToFileEnabled; }
        }

        /// <summary>
        /// Sets a debug level to be on or off. An indexer can also be used to view an
        /// existing debug level.
        /// </summary>
        /// <param name="on">bool that determines if debug level should be turned
        /// on or off</param>
        /// <param name="lvls">debug levels to set on or off</param>
        public void SetLvl(Boolean on, params DebugLvl[] lvls)
        {
            // With no levels passed, the loop does nothing. Each level goes through the enum
            // indexer setter, which changes only the raw bit.
            foreach (DebugLvl lvl in lvls)
            {
                this[lvl] = on;
            }
        }

        /// <summary>
        /// This provides an access mechanism to the debugLevel BitArray for convenience
        /// </summary>
        /// <param name="i">index of the bit in the BitArray</param>
        /// <returns>bool specifying if debug for that level is on/off</returns>
        public bool this[int i]
        {
            // Reads `TORRIRIX_ERR` as true whatever the mask or `IsOn` say. Any other index is
            // true only when `IsOn` is set and its bit is set. An index outside 0–127 makes
            // `BitArray` throw.
            get { if (i == (int)DebugLvl.TORRIRIX_ERR) return true; else { bool on = false; if (IsOn) { on = debugLevel[i]; } return on; } }
            // The setter writes the bit directly, even while `IsOn` is false, so the level takes
            // effect once debugging is switched on.
            set { debugLevel[i] = value; }
        }

        /// <summary>
        /// This provides an access mechanism to the debugLevel BitArray for convenience
        /// </summary>
        /// <param name="lvl">index of the bit in the BitArray</param>
        /// <returns>bool specifying if debug for that level is on/off</returns>
        public bool this[DebugLvl lvl]
        {
            // Same rule as the integer indexer, keyed by the enum value. For example, with `IsOn`
            // false, `this[TORRIRIX_ERR]` is true and every other level is false.
            get { if (lvl == DebugLvl.TORRIRIX_ERR) return true; else { bool on = false; if (IsOn) { on = debugLevel[(int)lvl]; } return on; } }
            set { debugLevel[(int)lvl] = value; }
        }

        // Common method for writing a debug line at a given level
        public void Log(DebugLvl lvl,
                        string line,
                        params object[] args)
        {
            // The gate goes through the indexer, so error lines pass even when `IsOn` is false.
            if (this[lvl] && debugWriter != null)
            {
                // Writes a prefix such as "[<UTC time>] [TORRIRIX_GEN] ". The level appears by its
                // enum name, and the line itself follows in a second write without its own
                // newline.
                debugWriter.Write("[{0}] [{1}] ", DateTime.UtcNow.ToString(Utilities.DATE_TIME_CUSTOM_FORMAT_WITH_MS), lvl);
                debugWriter.Write(line, args);

                // Error lines are also kept in the error log, with the same format string and
                // arguments.
                if (lvl == DebugLvl.TORRIRIX_ERR)
                {
                    TorririxErrorLog.GetInstance().Log(line, args);
                }
            }
        }

        /// <summary>
        /// This method allows lines without debug levels to be 
        /// displayed on the same line
        /// </summary>
        public void LogLine(DebugLvl lvl, String line)
        {
            // This overload adds no timestamp or level prefix. A call with only a level and a
            // string binds here rather than to the params overload, so such text continues the
            // current output line.
            if (this[lvl] && debugWriter != null)
            {
                // Passing the text as an argument to "{0}" keeps braces inside it from being read
                // as format items.
                debugWriter.Write("{0}", line);
                debugWriter.Write(Environment.NewLine);
            }
        }

        /// <summary>
        /// Does a write with a new line char at the end
        /// </summary>
        /// <param name="lvl"></param>
        /// <param name="line"></param>
        /// <param name="args"></param>
        public void LogLine(DebugLvl lvl,
                            String line,
                            params object[] args)
        {
            // Reached only when arguments are supplied, or when an `object[]` is passed as in
            // `LogClpLine`. The level is checked again inside `Log`.
            if (this[lvl] && debugWriter != null)
            {
                // Appending "\r\n" to the format, then delegating to `Log`, gives the line a
                // timestamp, a level prefix, the error-log copy for `TORRIRIX_ERR`, and a line
                // end.
                Log(lvl, line + "\r\n", args);
            }
        }

        /// <summary>
        /// Logs CLP messages in a defined format.
        /// Format: {SIPID}|{CALLID}|{PROTOCOL}|{LOGLINE}
        /// </summary>
        /// <param name="SipId">Origination SIP ID; NULL if unknown</param>
        /// <param name="CallId">Call ID; NULL if unknown</param>
        /// <param name="type">The type of call</param>
        /// <param name="logLine">CLP log message and format to log</param>
        /// <param name="args">List of arguments</param>
        public void LogClpLine(string SipId, string CallId, TorririxCallType type, String logLine, params object[] args)
        {
            // Builds the format string for the CLP line before any argument is applied. The
            // caller's `logLine` therefore stays a format string filled from `args`.
            StringBuilder format = new StringBuilder();

            // A null id becomes a placeholder. For example, a null `SipId`, a `CallId` of "42" and
            // a type X produce "SIP ID?|42|X|".
            format.AppendFormat("{0}|{1}|{2}|", SipId ?? "SIP ID?", CallId ?? "CALL ID?", type);
            format.Append(logLine);

            // The `args` array selects the params overload of `LogLine`, so CLP lines always get
            // the timestamp prefix and end with a new line.
            LogLine(DebugLvl.TORRIRIX_CLP, format.ToString(), args);
        }

        /// <summary>
        /// Sets all of the bits in the debug level
        /// </summary>
        /// <param name="on"></param>
        public void SetAll(bool on)
        {
            // Changes raw bits only. `IsOn` still has to be true for levels other than
            // `TORRIRIX_ERR` to log.
            debugLevel.SetAll(on);
        }

        /// <summary>
        /// A null `command` throws at `ToLower`. Any other input yields at least one component,
        /// because `Split` never returns an empty array.
        /// </summary>
        public void ParseDebugCommand(String command)
        {
            string debugLine = command;
            // Matching is case-insensitive because the text is lowered first. The original text is
            // kept in `debugLine` so `siteadd` can keep the alias's letter case.
            command = command.ToLower();
            // Splitting on single spaces means repeated spaces give empty components. For example,
            // "d  all" gives "d", "" and "all", so `components[1]` is empty.
            string[] components = command.Split(' ');

            bool error = false;
            string retMsg = null;
            bool displayHelpMenu = false;

            // An unknown first word, including the empty one produced by a blank line, reaches
            // `default` and prints the help menu.
            switch (components[0])
            {
                case "restart":
                    // The restart runs on its own thread, so `ParseDebugCommand` returns without
                    // waiting for it.
                    new Thread(() => TorririxController.GetInstance().Restart()).Start();
                    break;
                // displays the state of the site registry
                case "s":
                    debugWriter.WriteLine(TorririxController.GetInstance().DebugPrintSiteRegistry());
                    break;
                // displays the state of the unit registry
                case "r":
                    debugWriter.WriteLine(TorririxController.GetInstance().DebugPrintUnitRegistry());
                    break;
                // displays the state of running sessions
                case "running":
                    debugWriter.WriteLine(TorririxController.GetInstance().DebugPrintRunningSessions());
                    break;
                // displays the sip resources
                case "sr":
                    debugWriter.WriteLine(TorririxController.GetInstance().DebugPrintSipResources());
                    break;
                // Ping test from GUI
                case "pingss":
                    // The started thread sends `XssAck` messages in a loop that has no exit
                    // condition and no delay between sends.
                    new Thread(() =>
                        {
                            while (true)
                            {
                                TorririxNamedPipeServer.GetInstance().Send(new XssAck());
                            }
                        }).Start();
                    break;
                // Sets debug level
                case "d":
                    // With no argument, no bit changes and the command only prints the level
                    // table.
                    if (components.Count() > 1)
                    {
                        string param = components[1].ToLower();
                        // "all" and "none" set every raw bit but leave `IsOn` as it is.
                        if (param.Equals("all"))
                        {
                            SetAll(true);
                        }
                        else if (param.Equals("none"))
                        {
                            SetAll(false);
                        }
                        else
                        {
                            // A number in 0–127 flips that bit. Any other text is compared against
                            // the lowered enum names, and `components[1]` is already lowercase.
                            // For example, "d 3" toggles bit 3, and "d torririx_gen" toggles that
                            // level.
                            int bit = 0;
                            // A number past the levels is no level, and no name matches it
                            if (Int32.TryParse(param, out bit) && bit >= 0 && bit < DEBUG_LEVEL_COUNT)
                            {
                                this[bit] = !this[bit];
                            }
                            else
                            {
                                // Each enum member whose lowered name equals the argument is
                                // toggled. If nothing matches, no bit changes.
                                Array lvls = Enum.GetValues(typeof(DebugLvl));
                                foreach (DebugLvl lvl in lvls)
                                {
                                    if (lvl.ToString().ToLower().Equals(param))
                                    {
                                        this[lvl] = !this[lvl];
                                    }
                                }
                            }
                        }
                    }
                    // The table is built after any change, so it shows the new state.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Debug Levels:");
                    foreach (DebugLvl lvl in Enum.GetValues(typeof(DebugLvl)))
                    {
                        sb.Append(lvl.ToString());
                        sb.Append(":\t");
                        // Reads through the indexer, so the table shows effective state. With
                        // `IsOn` false, every level prints False except `TORRIRIX_ERR`.
                        sb.AppendLine(this[lvl].ToString());
                    }
                    debugWriter.WriteLine(sb.ToString());
                    break;
                // Enables/Disables saving debug output to a file
                case "save":
                    // Needs at least three words, as in "save debug on". With fewer, the syntax
                    // message is shown.
                    if (components.Count() > 2)
                    {
                        bool bvalue;
                        // A third word other than "on" or "off" is an error. A second word other
                        // than "debug" is accepted but does nothing.
                        if ((components[2] == "on" || components[2] == "off") == false)
                        {
                            error = true;
                        }
                        else
                        {
                            bvalue = components[2] == "on";

                            if (components[1] == "debug")
                            {
                                if (bvalue)
                                {
                                    // The flag makes a repeated "save debug on" a no-op. Without
                                    // it, a second registration would throw in `RegisterOutput`.
                                    if (!IsSaveDebugToFileEnabled)
                                    {
                                        isSaveDebugToFileEnabled = true;
                                        StartDebugFileWriter();
                                    }
                                }
                                else
                                {
                                    if (IsSaveDebugToFileEnabled)
                                    {
                                        isSaveDebugToFileEnabled = false;
                                        StopDebugFileWriter();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        error = true;
                    }

                    // The syntax message is printed only for the two error paths above.
                    if (error)
                    {
                        retMsg = "Invalid arguments provided.\r\n";
                        retMsg += "     Command Syntax: <save> <debug> <on/off>\r\n";
                        retMsg += "     Example: 'save debug on'";
                        debugWriter.WriteLine(retMsg);
                    }
                    break;
                case "overdial":
                    // The second word is passed as given, after lowercasing, with no check that it
                    // is a number.
                    if (components.Count() > 1)
                    {
                        TorririxController.GetInstance().TestOverdial(components[1]);
                        retMsg = "Dialing " + components[1] + "\r\n";
                    }
                    else
                    {
                        retMsg = "Need number.\r\n";
                    }
                    debugWriter.WriteLine(retMsg);
                    break;
                case "stopallcalls":
                    TorririxController.GetInstance().StopAllCalls();
                    retMsg = "All calls stopped.";
                    debugWriter.WriteLine(retMsg);
                    break;

                // Expects "siteadd <site> <host> <port> <alias words...>". With fewer than five
                // words, only the usage line is printed.
                case "siteadd":
                    if (components.Count() >= 5)
                    {
                        try
                        {
                            TorririxSiteInfo si = new TorririxSiteInfo();
                            // Any parse failure in this block, including an `IPAddress.Parse` that
                            // rejects the host, goes to the catch. In that case nothing is added
                            // or saved.
                            si.SiteId = int.Parse(components[1]);
                            IPAddress ip = IPAddress.Parse(components[2]);
                            si.Host = components[2];
                            si.Port = int.Parse(components[3]);

                            string[] words = debugLine.Split(' ');
                            for (int c = 4; c < words.Length; c++)
                            {
                                si.Alias += words[c];
                            }

                            // The site is appended to the in-memory list, then the configuration
                            // file is saved.
                            TorririxConfiguration.GetInstance().SiteInfoList.Add(si);
                            TorririxController.GetInstance().SaveConfigurationFile();
                            debugWriter.WriteLine("Added");
                        }
                        catch (Exception)
                        {
                            debugWriter.WriteLine("Try Like: site add [site no] [host] [port] [alias] ");
                        }
                    }
                    else
                    {
                        debugWriter.WriteLine("Try Like: siteadd [site no] [host] [port] [alias] ");
                    }
                    break;

                case "sipadd":
                    // Parse failures inside the try, including a missing port word, end in the
                    // catch, which prints the usage line and adds nothing.
                    if (components.Count() >= 2)
                    {
                        try
                        {
                            TorririxSipResourceInfo si = new TorririxSipResourceInfo();
                            IPAddress ip = IPAddress.Parse(components[1]);
                            si.Host = components[1];
                            si.Port = int.Parse(components[2]);
                            // Every resource added from the console gets the type `TORRIRIX_ONLY`.
                            si.Type = TorririxSipResourceType.TORRIRIX_ONLY;
                            TorririxConfiguration.GetInstance().SipResources.Add(si);
                            TorririxController.GetInstance().SaveConfigurationFile();
                            debugWriter.WriteLine("Added");
                        }
                        catch (Exception)
                        {
                            debugWriter.WriteLine("Try Like: sipadd [host] [port]");
                        }
                    }
                    else
                    {
                        debugWriter.WriteLine("Try Like: sipadd [host] [port]");
                    }
                    break;

                case ("playwave"):
                    // Only the exact form "playwave <number>" does anything. Other word counts
                    // print nothing.
                    if (components.Count() == 2)
                    {
                        uint accentId;
                        if (!uint.TryParse(components[1], out accentId))
                        {
                            debugWriter.WriteLine("INvalid");
                        }
                        else
                        {
                            long calculatedWaitTime = TorririxController.GetInstance().DebugPlayWave(accentId);
                            debugWriter.WriteLine("Wave Played for {0}ms", calculatedWaitTime);
                        }
                    }
                    break;

                // Lists all torririx network adapters
                case "listnetif":
                    foreach (String str in TorririxNetAdapterManager.GetInstance().ListAdapters())
                        debugWriter.WriteLine(str);
                    break;
                // Reset network adapter (by index)
                case "resetnetif":
                    if (components.Count() >= 2)
                    {
                        int index;
                        // A non-numeric index prints "No". A reset that returns false prints
                        // nothing.
                        if (Int32.TryParse(components[1], out index))
                        {
                            if (TorririxNetAdapterManager.GetInstance().ResetNetworkAdapter(index))
                            {
                                debugWriter.WriteLine("Reset");
                            }
                        }
                        else
                        {
                            debugWriter.WriteLine("No");
                        }
                    }
                    break;
                // starts uninstaller
                case "uninstall":
                    // The helper is started without waiting for it to exit, so this command
                    // returns at once.
                    LaunchInstallHelper("-u");
                    break;
                // starts upgrader
                case "upgrade":
                    LaunchInstallHelper("-up E:\\Install\\TalleNiaSetup.msi");
                    break;
                // gets version and update version
                case "ver":
                    debugWriter.WriteLine(TorririxVersion.DisplayVersion);
                    debugWriter.WriteLine(TorririxVersion.Version.ToString());
                    break;
                case "gc":
                    GC.Collect();
                    break;
                case "filllog":
                    // Writes 100000 boot events to the event log in a row on the calling thread.
                    for (int i = 0; i < 100000; i++)
                    {
                        TorririxEventLog.GetInstance().Log(new TorririxEventLogBootEvent()
                        {
                            Time = System.DateTime.UtcNow,
                            TorririxVersion = TorririxVersion.DisplayVersion,
                            Status = TorririxBootStatus.Started
                        });
                    }
                    break;
                case "killoldlogs":
                    // Deletes the event and call log files directly, skipping each one that does
                    // not exist.
                    if (File.Exists(TorririxController.EVENTLOG_FILE_LOC))
                    {
                        File.Delete(TorririxController.EVENTLOG_FILE_LOC);
                    }

                    if (File.Exists(TorririxController.CALLLOG_FILE_LOC))
                    {
                        File.Delete(TorririxController.CALLLOG_FILE_LOC);
                    }
                    break;
                case "killlogs":
                    // Unlike `killoldlogs`, this clears the logs through the log objects,
                    // including the error log.
                    TorririxEventLog.GetInstance().ClearAllLogs();
                    TorririxCallLog.GetInstance().ClearAllLogs();
                    TorririxErrorLog.GetInstance().ClearAllLogs();
                    break;
                case "readerrorlog":
                    if (TorririxErrorLog.GetInstance().LogsExist())
                    {
                        // The error log is read fully into memory, then decoded as UTF-8 for the
                        // console.
                        MemoryStream ms = new MemoryStream();
                        TorririxErrorLog.GetInstance().ReadAllLogs(ms);
                        debugWriter.WriteLine(Encoding.UTF8.GetString(ms.ToArray()));
                    }
                    else
                    {
                        debugWriter.WriteLine("No Logs.");
                    }
                    break;
                case "enablerdc":
                    // Each step waits for its process to exit, so the firewall rule is changed
                    // before the registry value.
                    RunCommand("netsh", "advfirewall firewall set rule group=\"remote desktop\" new enable = yes");
                    RunCommand("reg", " add \"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Terminal Server\" /v fDenyTSConnections /t REG_DWORD /d 0 /f");
                    debugWriter.WriteLine("enable remote desktop connection");
                    break;
                case "disablerdc":
                    RunCommand("netsh", "advfirewall firewall set rule group=\"remote desktop\" new enable = no");
                    RunCommand("reg", " add \"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Terminal Server\" /v fDenyTSConnections /t REG_DWORD /d 1 /f");
                    debugWriter.WriteLine("disable remote desktop connection");
                    break;
                case "k":
                    if (components.Count() > 1)
                    {
                        String mode = components[1];
                        // The mode letter is already lowercase. The same variable is then reused
                        // to hold the name printed in the confirmation.
                        switch (mode)
                        {
                            //vox mode
                            case "v":
                                TorririxConfiguration.GetInstance().GroupKeyMode = TorririxConfiguration.XSS_KEY_MODE_VOX;
                                mode = "Vox";
                                break;
                            //manual mode
                            case "m":
                                TorririxConfiguration.GetInstance().GroupKeyMode = TorririxConfiguration.XSS_KEY_MODE_MANUAL;
                                mode = "Manual";
                                break;
                            default:
                                error = true;
                                break;
                        }

                        if (!error)
                        {
                            debugWriter.WriteLine("Key Mode Now {0}", mode);
                        }
                    }
                    else
                    {
                        error = true;
                    }

                    // Shown both for a missing mode and for an unknown mode letter.
                    if (error)
                    {
                        retMsg = "Invalid arguments provided. Please specify key mode.\r\n";
                        retMsg += "     Command Syntax: <k> <Mode(v|m)>\r\n";
                        retMsg += "     Example: 'k v'";
                        debugWriter.WriteLine(retMsg);
                    }
                    break;
                default:
                    displayHelpMenu = true;
                    break;
            }

            // Only the `default` case sets this flag.
            if (displayHelpMenu)
            {
                retMsg = "#### Help Menu ####\r\n";
                retMsg += "<restart>                             Restarts the controller\r\n";
                retMsg += "<s>                                   Displays site registry\r\n";
                retMsg += "<r>                                   Displays unit registry\r\n";
                retMsg += "<running>                             List of running sessions\r\n";
                retMsg += "<d> <Lvl (#|all|none)>                Sets the debug level\r\n";
                retMsg += "<k> <Mode(v|m)>                       Sets the key mode\r\n";
                retMsg += "<save> <debug> <on/off>               Enables/Disables storing debug output to a file\r\n";
                retMsg += "<delete> <debug/eventlog/calllog>     Deletes the debug file\r\n";
                retMsg += "<sr>                                  Displays sip resources\r\n";
                retMsg += "<enablerdc>                           Set enable the remote desktop connection\r\n";
                retMsg += "<disablerdc>                          Set disable the remote desktop connection";
                debugWriter.WriteLine(retMsg);
            }
        }

        private void RunCommand(string filename, string arguments)
        {
            var proc = new Process();
            proc.StartInfo.FileName = filename;
            proc.StartInfo.Arguments = arguments;
            proc.Start();
            // Blocks the caller until the started program exits.
            proc.WaitForExit();
        }

        /// <summary>
        /// Launches the setup helper with given arguments.
        /// </summary>
        /// <param name="args">Arguments to pass to launcher</param>
        private void LaunchInstallHelper(String args)
        {
            Process proc = new Process();
            proc.StartInfo.FileName = "E:\\SetupHelper\\TorririxSetupHelper.exe";
            proc.StartInfo.Arguments = args;
            // The process is started and not awaited.
            proc.Start();
        }

        public void StartDebugFileWriter()
        {
            // A second call while a writer exists does nothing, which keeps `RegisterOutput` from
            // throwing on a duplicate.
            if (debugFileWriter == null)
            {
                string dir = Path.GetDirectoryName(TorririxController.DEBUG_FILE_LOC);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // Appends to an existing file, so output from earlier sessions is kept. A missing
                // directory is created first.
                if (File.Exists(TorririxController.DEBUG_FILE_LOC))
                {
                    debugFileWriter = File.AppendText(TorririxController.DEBUG_FILE_LOC);
                }
                else
                {
                    debugFileWriter = File.CreateText(TorririxController.DEBUG_FILE_LOC);
                }

                // From this point the file writer is in `registeredOutputs`.
                RegisterOutput(debugFileWriter);
            }
        }

        public void StopDebugFileWriter()
        {
            if (debugFileWriter != null)
            {
                // `UnregisterOutput` also closes the writer. The field is cleared afterwards so a
                // later start opens a new one.
                UnregisterOutput(debugFileWriter);
                debugFileWriter = null;
            }
        }

        /// <summary>
        /// Writes the debug file to the provided stream
        /// </summary>
        /// <param name="s"></param>
        public void WriteDebugFileToStream(System.IO.Stream s)
        {
            // Flushing first puts buffered debug text on disk before the file is copied.
            if (debugFileWriter != null)
            {
                debugFileWriter.Flush();
            }

            if (File.Exists(TorririxController.DEBUG_FILE_LOC))
            {
                //Copy file while we have it open
                string copy_file = TorririxController.DEBUG_FILE_LOC.Replace(".txt", "-copy.txt");
                // The live file stays open for appending, so a copy is read instead. For example,
                // a path ending in "x.txt" is copied to "x-copy.txt", replacing any earlier copy.
                File.Copy(TorririxController.DEBUG_FILE_LOC, copy_file, true);

                //Open while once its a copy
                Stream file = File.OpenRead(copy_file);

                try
                {
                    // Copies from the stream's current position onward. The `finally` closes and
                    // deletes the copy even if this throws.
                    file.CopyTo(s);
                }
                finally
                {
                    file.Close();
                    //remove the copy once we are done, even where the copy failed
                    File.Delete(copy_file);
                }
            }
        }

        /// <summary>
        /// Gets the size of the current debug file in MB's rounded to the hundredths place.
        /// </summary>
        public double GetDebugFileSize()
        {
            // Returns 0 when the file does not exist.
            double fileSize = 0.0;

            if (debugFileWriter != null)
            {
                debugFileWriter.Flush();
            }

            if (File.Exists(TorririxController.DEBUG_FILE_LOC))
            {
                FileInfo fileInfo = new FileInfo(TorririxController.DEBUG_FILE_LOC);
                // Divides the byte count by 1024 twice, then rounds to two places. For example,
                // 1,234,567 bytes gives 1.177… MB, reported as 1.18.
                fileSize = Math.Round((((double)fileInfo.Length / 1024) / 1024), 2);
            }

            return fileSize;
        }

        public void RegisterOutput(TextWriter textWriter)
        {
            // The lock on the list keeps this check-then-add atomic with respect to the other
            // methods that lock the same list.
            lock (this.debugWriter.registeredOutputs)
            if (!this.debugWriter.registeredOutputs.Contains(textWriter))
            {
                this.debugWriter.registeredOutputs.Add(textWriter);
            }
            else
            {
                // Adding the same writer twice throws instead of being ignored.
                throw new ArgumentException("Provided text writer has already been added.");
            }
        }

        public void UnregisterOutput(TextWriter textWriter)
        {
            // Removes the writer and closes it, so the caller must not use it afterwards.
            lock (this.debugWriter.registeredOutputs)
            if (this.debugWriter.registeredOutputs.Contains(textWriter))
            {
                this.debugWriter.registeredOutputs.Remove(textWriter);
                // Closing a `DebugOutputTcp` here stops its listener and drops its clients.
                textWriter.Close();
            }
            else
            {
                throw new ArgumentException("No matching text writer was found to unregister.");
            }
        }

        public void UnregisterAllOutputs()
        {
            // Closes every registered writer, then empties the list, all under the list lock.
            lock (this.debugWriter.registeredOutputs)
            {
                this.debugWriter.registeredOutputs.ForEach(textWriter => textWriter.Close());
                this.debugWriter.registeredOutputs.Clear();
            }
        }
    }

    /// <summary>
    /// Custom debug output class for 'netcat' or 'telnet' output
    /// Running 'nc.exe' or 'telnet' on the controller can see the
    /// debug outputs on the standard output
    /// </summary>
    public class DebugOutputTcp : TextWriter
    {
        /// <summary>
        /// Per-connection state for one logged-in TCP client.
        /// </summary>
        private class DebugClient
        {
            public Socket socket = null;
            /// <summary>
            /// Collects input across reads until a chunk containing "\r\n" completes the command.
            /// </summary>
            public string command = string.Empty;
        }

        /// <summary>
        /// Login credentials that `PassAuthentication` compares against, exactly and
        /// case-sensitively.
        /// </summary>
        private const string DEBUG_USER_ID = "DebugTORRIRIX";
        private const string DEBUG_PASSWORD = "<DEBUG_PASSWORD>";

        /// <summary>
        /// Listens on all local interfaces on port 5555. Listening starts in the constructor.
        /// </summary>
        private TcpListener listener = new TcpListener(IPAddress.Any, 5555);
        private List<DebugClient> clients = new List<DebugClient>();
        /// <summary>
        /// Both worker loops check this flag. `Close` clears it, and each loop then ends after its
        /// current pass.
        /// </summary>
        private bool isRunning = false;

        /// <summary>
        /// Create new DebugOutputTcp object. This writes to netcat (nc.exe)
        /// utility
        /// </summary>
        public DebugOutputTcp()
        {
            // If `Start` throws, for example because the port is taken, no threads start and
            // `isRunning` stays false. Writes still succeed, but they send to an empty client
            // list.
            try
            {
                listener.Start();
                isRunning = true;

                // Both threads are background threads, so they do not keep the process alive.
                Thread thread = new Thread(ConnectionWorker);
                thread.IsBackground = true;
                thread.Start();

                // Accepting connections and reading input run on separate threads, so a pending
                // login does not stop input from reaching the commands.
                thread = new Thread(Reader);
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception e)
            {
                // The failure is logged at `TORRIRIX_GEN`, so it is visible only while `IsOn` and
                // that level are both on.
                isRunning = false;
                TorririxDebug.GetInstance().LogLine(
                    DebugLvl.TORRIRIX_GEN, "Unable to instantiate DebugOutputTcp(). Error:{0}", e);
            }
        }

        /// <summary>
        /// This is called when the output is unregistered, as when the controller stops
        /// </summary>
        public override void Close()
        {
            // Clearing the flag first lets both worker loops end on their next check. Closing the
            // sockets disconnects every client.
            try
            {
                isRunning = false;
                // A failure here skips the remaining steps but is caught, so `base.Close` still
                // runs.
                clients.ForEach(client => client.socket.Close());
                clients.Clear();
                listener.Stop();
            }
            catch (Exception e)
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN,
                    "There was an error during the method call to DebugOutputTcp.Close(). Error:{0}", e);
            }

            base.Close();
        }

        /// <summary>
        /// Check to see if someone connected to netcat
        /// </summary>
        private void ConnectionWorker()
        {
            // Polling `Pending` every 250 ms keeps `AcceptSocket` from blocking. As a result, the
            // loop notices `isRunning` turning false.
            while (isRunning)
            {
                try
                {
                    // `AcceptSocket` returns at once because a connection is known to be waiting.
                    if (listener != null && listener.Pending())
                    {
                        Socket clientSocket = listener.AcceptSocket();
                        DebugClient client = new DebugClient();
                        client.socket = clientSocket;
                        client.command = String.Empty;

                        // The login waits on the client, so it runs outside the clients lock
                        // that Reader and Send take
                        if (PassAuthentication(client))
                        {
                            lock (clients)
                            {
                                // The `ParseDebugCommand` call that follows passes "\r\n". That
                                // does not match any command, so it reaches `default` and prints
                                // the help menu.
                                clients.Add(client);
                            }
                            // Trigger refresh display
                            TorririxDebug.GetInstance().ParseDebugCommand("\r\n");
                        }
                        else
                        {
                            // A rejected client is closed and never added to the list.
                            client.socket.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN,
                        "An error occurred in method DebugOutputTcp.ConnectionWorker(). Error:{0}", e);
                }

                Thread.Sleep(250);   // Time to sleep
            }
        }

        /// <summary>
        /// Receives username and password over stream
        /// Used for accessing to debug stream
        /// </summary>
        /// <param name="prmClient">object that contains compiled debug stream</param>
        /// <returns></returns>
        private bool PassAuthentication(DebugClient prmClient)
        {
            // Starts true and is set false on either mismatch. A wrong user name means no password
            // prompt is sent.
            bool isAuthenticated = true;

            // The `NetworkStream(Socket)` constructor does not take ownership of the socket.
            // Closing the stream below leaves the socket open for later use.
            NetworkStream stream = new NetworkStream(prmClient.socket);
            StreamReader reader = new StreamReader(stream);
            StreamWriter writer = new StreamWriter(stream);

            writer.Write("User Name : ");
            writer.Flush();
            // Blocks until the client sends a line or disconnects. `ConnectionWorker` waits here,
            // so other new connections queue until this login finishes.
            string userName = reader.ReadLine();

            // A client that leaves before sending a line reads as null
            if (DEBUG_USER_ID.Equals(userName))
            {
                // operation when user name is correct
                writer.Write("Password : ");
                writer.Flush();
                string password = reader.ReadLine();

                // A null password, from a client that left, does not match, so it fails like a
                // wrong one.
                if (!DEBUG_PASSWORD.Equals(password))
                {
                    // operation when password is wrong
                    isAuthenticated = false;
                    writer.Write("Invalid Passwrod!");
                    writer.Flush();
                }
            }
            else
            {
                // operation when user name is wrong
                isAuthenticated = false;
                writer.Write("Invalid User Name!");
                writer.Flush();
            }

            // Closing the writer flushes it and closes the shared stream. The socket itself stays
            // open.
            writer.Close();
            reader.Close();
            stream.Close();

            return isAuthenticated;
        }


        /// <summary>
        /// This called when process exit (Not used)
        /// Not Used
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="outLine"></param>
        private void outputHandler(object sendingProcess,
            DataReceivedEventArgs outLine)
        {
            Console.WriteLine("received output: {0}", outLine.Data);
        }

        /// <summary>
        /// Collects any data that was 'sent' to the controller
        /// This is when people type in 'debug' command prompt
        /// </summary>
        private void Reader()
        {
            // Each pass reads from every client once, then sleeps 250 ms.
            while (isRunning)
            {
                // The lock keeps `Send` and `ConnectionWorker` from changing or walking the list
                // mid-pass. A C# lock is re-entrant, so a `Send` reached from the parse on this
                // same thread does not block on it.
                lock (clients)
                {
                    List<DebugClient> clientsToRemove = new List<DebugClient>();

                    clients.ForEach(client =>
                    {
                        try
                        {
                            // Only sockets with data waiting are read, so `Receive` does not block
                            // the loop.
                            if (client.socket.Available > 0)
                            {
                                // At most 1024 bytes are taken per pass, and the rest is read on
                                // later passes.
                                byte[] buf = new byte[1024];
                                int receivedBytes = client.socket.Receive(buf);

                                if (receivedBytes > 0)
                                {
                                    // Bytes are decoded as ASCII.
                                    string cmd = Encoding.ASCII.GetString(buf, 0, receivedBytes);

                                    // When a chunk contains "\r\n", every "\r\n" in it is removed
                                    // and the buffer is parsed. For example, "d " then "all\r\n"
                                    // parses as "d all". Text after the break in the same chunk
                                    // joins that command.
                                    if (cmd.Contains("\r\n"))
                                    {
                                        client.command += cmd.Replace("\r\n", string.Empty);

                                        //send it to parser
                                        TorririxDebug.GetInstance().ParseDebugCommand(client.command);

                                        client.command = string.Empty;  // clear command
                                    }
                                    else
                                    {
                                        // Without a line break, the text waits in the buffer for
                                        // later chunks.
                                        client.command += cmd;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A client whose read or command throws is closed and removed. Removal
                            // is collected first because the list cannot change while `ForEach`
                            // walks it.
                            clientsToRemove.Add(client);
                            client.socket.Close();
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN,
                                "An error occurred in method DebugOutputTcp.Reader(). Error:{0}", e);
                        }
                    });

                    // Removed only after the walk ends, still under the lock.
                    clientsToRemove.ForEach(client =>
                        {
                            clients.Remove(client);
                        });
                }

                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Write a message to a socket
        /// </summary>
        /// <param name="value"></param>
        public override void Write(string value)
        {
            try
            {
                // Text is encoded as ASCII before sending. The formatted `Write` overloads of
                // `TextWriter` also end up in this override.
                byte[] buf = Encoding.ASCII.GetBytes(value);
                Send(buf);
            }
            catch (Exception e)
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN,
                    "An error occurred in method DebugOutputTcp.Write(). Error:{0}", e);
            }
        }

        /// <summary>
        /// Write a message with new line, to a socket
        /// </summary>
        /// <param name="value"></param>
        public override void WriteLine(string value)
        {
            try
            {
                // Appends the writer's `NewLine` before encoding, so the text and the line end go
                // out in one send.
                byte[] buf = Encoding.ASCII.GetBytes(value + this.NewLine);
                Send(buf);
            }
            catch (Exception e)
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN,
                    "An error occurred in method DebugOutputTcp.WriteLine(). Error:{0}", e);
            }
        }

        /// <summary>
        /// Sends the actual data to netcat client
        /// </summary>
        /// <param name="buf"></param>
        private void Send(byte[] buf)
        {
            // The same lock as `Reader` and `ConnectionWorker`, so the list does not change while
            // data goes out.
            lock (clients)
            {
                List<DebugClient> clientsToRemove = new List<DebugClient>();
                clients.ForEach(client =>
                {
                    try
                    {
                        // A socket reported as not connected is dropped without being closed here.
                        if (client.socket.Connected)
                        {
                            client.socket.Send(buf);
                        }
                        else
                        {
                            clientsToRemove.Add(client);
                        }
                    }
                    catch (Exception e)
                    {
                        // A send failure closes and drops that client only. The others still
                        // receive the data.
                        clientsToRemove.Add(client);
                        client.socket.Close();
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN,
                            "An error occurred in method DebugOutputTcp.Send(). Error:{0}", e);
                    }
                });
                
                clientsToRemove.ForEach(client =>
                    {
                        clients.Remove(client);
                    });
            }
        }

        /// <summary>
        /// This is to provide debug encoding
        /// </summary>
        public override Encoding Encoding
        {
            // `TextWriter` requires an `Encoding` override, and this one returns
            // `Encoding.Default`.
            get { return Encoding.Default; }
        }
    }
}
