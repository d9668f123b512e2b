/*
 * Runs a call-controller service as a single process-wide controller. Construction prepares the
 * data folders, moves in any staged network-manager and key files, and loads the configuration and
 * user roles. Start then brings up debug output, the event and call logs, the XRC site
 * connections, the streaming-server child process and its named pipe, the SIP server and the
 * network-manager listener, and Stop takes them down again. Events from sites, SIP invites, pipe
 * messages and network-manager requests are routed to handlers. These handlers create, look up and
 * end call sessions in activeSessions and keep unit registrations in unitRegistry. Shared state is
 * guarded by controlLock, siteUnitLock, userRoleLock and by locking the activeSessions,
 * fileTransfers and trackingConnections lists themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;
using Konnetic.Signalling.Sip;
using NnmMessaging;
using NnmMessaging.auth;
using NnmMessaging.Connections;
using NnmMessaging.FileXfer;
using NnmMessaging.Torririx;
using CalvoTor;
using TorririxConfigurationLib;
using TorririxConfigurationLib.Logging;
using TorririxConfigurationLib.Logging.CallLogs;
using TorririxConfigurationLib.Logging.EventLogs;
using TalleNia.Units;
using TalleNia.Util;
using TalleNia.XmlLogger;
using TalleNia.Xrc.Site;
using TalleNia.Xrc.TrustedConnection;
using TalleNia.Xrc.TrustedConnection.Messages;
using TalleNia.TorririxCall;
using TalleNia.TorririxPipes;
using TalleNia.TorririxPipes.Messages;
using TalleNia.TorririxSip;

namespace TalleNia
{
    /// <summary>
    /// Singleton reached through GetInstance. The private constructor does the one-time filesystem
    /// and configuration setup, while Start and Stop can run many times over the life of the
    /// process to bring the service up and down.
    /// </summary>
    public class TorririxController
    {
        /// <summary>
        /// Serial port given to the network manager in Start, only when no debugger is attached.
        /// </summary>
        public const string NET_MANAGER_SERIAL_PORT = "COM1";
        /// <summary>
        /// Process name without the ".exe" extension, because Process.GetProcessesByName matches on
        /// bare names; StopStreamingServer uses it to find and kill the console started by
        /// StartStreamingServer.
        /// </summary>
        private const string STREAMING_SERVER_CONSOLE_NAME = "TORRIRIXStreamingServerConsole";
        /// <summary>
        /// Name of the mutex created and held in StartStreamingServer and closed again in
        /// StopStreamingServer.
        /// </summary>
        private const string TALLENIA_MUTEX_NAME = "TalleNiaMutex";

        #region STATIC PROPERTIES
        /// <summary>
        /// Drive of the running executable; every folder below is built from this root, so moving
        /// the executable to another drive moves all data with it.
        /// </summary>
        public static readonly string PROGRAM_DATA_DRIVE = new DriveInfo(Application.ExecutablePath).Name;
        /// <summary>
        /// Path.GetDirectoryName("Install\\") strips the trailing separator and returns "Install",
        /// so each of these folders is just the parent path plus one folder name, for example the
        /// drive root plus "Install".
        /// </summary>
        public static readonly string PROGRAM_INSTALL_FILES_FOLDER = Path.Combine(PROGRAM_DATA_DRIVE, Path.GetDirectoryName("Install\\"));
        /// <summary>
        /// Root of the data tree: config, debug, logs, client, temp, firmware and prompt folders
        /// sit under it, while the install and util folders sit directly on the drive root.
        /// </summary>
        public static readonly string PROGRAM_DATA_FOLDER = Path.Combine(PROGRAM_DATA_DRIVE, Path.GetDirectoryName("trident\\"));
        public static readonly string CONFIG_FOLDER = Path.Combine(PROGRAM_DATA_FOLDER, Path.GetDirectoryName("config\\"));
        public static readonly string DEBUG_FOLDER = Path.Combine(PROGRAM_DATA_FOLDER, Path.GetDirectoryName("debug\\"));
        public static readonly string DEBUG_FILE_NAME = "debugdat";
        public static readonly string EVENTLOG_FOLDER = Path.Combine(PROGRAM_DATA_FOLDER, Path.GetDirectoryName("eventLog\\"));
        public static readonly string EVENT_LOG_FILENAME = "eventlogdat";
        public static readonly string CALL_LOG_FOLDER = Path.Combine(PROGRAM_DATA_FOLDER, Path.GetDirectoryName("calllog\\"));
        public static readonly string CALL_LOG_FILENAME = "calllogdat";
        public static readonly string CLIENT_FOLDER = Path.Combine(PROGRAM_DATA_FOLDER, Path.GetDirectoryName("client\\"));
        public static readonly string TEMP_FOLDER_PATH = Path.Combine(PROGRAM_DATA_FOLDER, Path.GetDirectoryName("temp\\"));
        public static readonly string FIRMWARE_FILE_FOLDER = Path.Combine(PROGRAM_DATA_FOLDER, Path.GetDirectoryName("firmware\\"));
        public static readonly string PROMPT_FILE_FOLDER = Path.Combine(PROGRAM_DATA_FOLDER, Path.GetDirectoryName("promptfiles\\"));
        public static readonly string UTILITY_FILE_FOLDER = Path.Combine(PROGRAM_DATA_DRIVE, Path.GetDirectoryName("util\\"));

        /// <summary>
        /// Live configuration file; SaveConfigurationFile first moves it to OLD_CONFIG_FILE_LOC, so
        /// at most one earlier version is kept.
        /// </summary>
        public static readonly string CONFIG_FILE_LOC = Path.Combine(CONFIG_FOLDER, "config.xml");
        public static readonly string OLD_CONFIG_FILE_LOC = Path.Combine(CONFIG_FOLDER, "oldconfig.xml");
        /// <summary>
        /// Reboot-count file kept in the config folder.
        /// </summary>
        public static readonly string REBOOT_COUNT_LOC = Path.Combine(CONFIG_FOLDER, "rebootcount.bin");
        public static readonly string DEBUG_FILE_LOC = Path.Combine(DEBUG_FOLDER, "debug.txt");
        public static readonly string EVENTLOG_FILE_LOC = Path.Combine(EVENTLOG_FOLDER, "eventlog.xml");
        public static readonly string CALLLOG_FILE_LOC = Path.Combine(CALL_LOG_FOLDER, "calllog.xml");
        /// <summary>
        /// Network-manager file served to clients by SendNetworkManagerFile and replaced at
        /// construction by UpgradeNml.
        /// </summary>
        public static readonly string NETWORK_MANAGER_PATH = Path.Combine(CLIENT_FOLDER, "nml");
        /// <summary>
        /// Command script run by GetGKeyfromBox; the first line it prints becomes boxSerialKey.
        /// </summary>
        public static readonly string KEY_FILE_LOC = Path.Combine(UTILITY_FILE_FOLDER, "gk.cmd");
        /// <summary>
        /// Staged key script that ReplaceGk moves into the util folder; instance field initializers
        /// run before the constructor body, so these paths are set when the constructor calls
        /// UpgradeNml and ReplaceGk.
        /// </summary>
        public readonly string NEW_KEY_FILE_LOC = Path.Combine(PROGRAM_INSTALL_FILES_FOLDER, "gk.cmd");
        /// <summary>
        /// The previous network-manager file is kept here while a new one is moved in, and is moved
        /// back if that move fails.
        /// </summary>
        public readonly string BACKUP_NETWORK_MANAGER = NETWORK_MANAGER_PATH + ".old";
        /// <summary>
        /// Staged network-manager file picked up by UpgradeNml; a firmware upgrade extracts its
        /// archive into the same install folder.
        /// </summary>
        public readonly string NEW_NETWORK_MANAGER_PATH = Path.Combine(PROGRAM_INSTALL_FILES_FOLDER, "nml");
        /// <summary>
        /// Encoded user-role file read by LoadUserRoleFile and rewritten by HandleUserRolesSave.
        /// </summary>
        public static string USER_ROLE_LOC = Path.Combine(CONFIG_FOLDER, "TorririxUserRoles.bin");


        #endregion

        /// <summary>
        /// Created on the first GetInstance call; the constructor's disk and configuration work
        /// runs at that moment.
        /// </summary>
        private static TorririxController instance = null;

        /// <summary>
        /// Lifecycle states held in status: Start proceeds only from Stopped, Restart stops only
        /// from Started, and IsRunning treats Starting and Started as running.
        /// </summary>
        private enum EnumControllerStatus
        {
            Stopped,
            Stopping,
            Started,
            Starting
        }

        /// <summary>
        /// Named mutex created with initial ownership in StartStreamingServer and closed in
        /// StopStreamingServer.
        /// </summary>
        private Mutex talleNiaMutex;

        /// <summary>
        /// Serializes the streaming-server, XRC-site, site-connection and SIP-invite handlers and
        /// the two public prompt-session handlers, so none of these run at the same time as
        /// another.
        /// </summary>
        private readonly object controlLock = new object();

        /// <summary>
        /// Win32 SetSystemTime; it reads the struct as UTC and returns false on failure, with the
        /// error code kept because SetLastError is set.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
        public static extern bool SetSystemTime(ref Systemtime st);

        /// <summary>
        /// Mirrors the Win32 SYSTEMTIME layout of eight 16-bit fields; a C# struct is laid out
        /// sequentially by default, so the field order here must stay exactly as it is.
        /// </summary>
        public struct Systemtime
        {
            public short wYear;
            public short wMonth;
            /// <summary>
            /// Ignored by SetSystemTime, which is why HandleTimeSet leaves it at zero.
            /// </summary>
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        /// <summary>
        /// Saved by Start so that Restart can start again in the same console or service mode.
        /// </summary>
        private bool isConsoleMode = false;
        /// <summary>
        /// All live sessions. The list is also the lock object for itself; handlers copy matching
        /// sessions out under the lock and call into them afterwards, so a session that takes its
        /// own locks is never called while this one is held.
        /// </summary>
        private List<TorririxSession> activeSessions = new List<TorririxSession>();

        /// <summary>
        /// Built fresh on each Start and set to null by Stop.
        /// </summary>
        private NtiServerNetManager netManager;
        /// <summary>
        /// Reader for the hardware key; the key-check thread replaces it with its own instance
        /// before polling.
        /// </summary>
        private EvviVel evviVel;

        /// <summary>
        /// Shared debug logger; Start registers its outputs and Stop unregisters them.
        /// </summary>
        private readonly TorririxDebug debug = TorririxDebug.GetInstance();

        /// <summary>
        /// Sites keyed by XrcSite.Key, filled once per start by LoadSiteList and emptied by Stop.
        /// </summary>
        private Dictionary<string, XrcSite> siteRegistry = new Dictionary<string, XrcSite>();
        /// <summary>
        /// Guards siteRegistry and unitRegistry; Monitor locks are re-entrant, so methods holding
        /// it can still call GetUnitRecord and IsRegistered, which take it again.
        /// </summary>
        private readonly object siteUnitLock = new object();

        /// <summary>
        /// Current lifecycle state; it is compared directly with enum values and changed by
        /// assigning Value.
        /// </summary>
        private StateStopwatch<EnumControllerStatus> status = new StateStopwatch<EnumControllerStatus>(EnumControllerStatus.Stopped);

        /// <summary>
        /// Registration records keyed by the per-type MakeKey functions; GetUnitRecord adds a
        /// record for any SU or group id it is asked about, so lookups alone make this grow.
        /// </summary>
        private Dictionary<string, TorririxUnitRegRecord> unitRegistry = new Dictionary<string, TorririxUnitRegRecord>();

        /// <summary>
        /// Shared allocator of the UDP ports handed to each new interconnect or prompt session.
        /// </summary>
        private TorririxPortCollection torririxPort = TorririxPortCollection.GetInstance();

        /// <summary>
        /// Guards userRolesTab and is held by every reader and writer of it.
        /// </summary>
        private readonly object userRoleLock = new object();
        /// <summary>
        /// User roles keyed by username; used for login checks, role queries and role listing over
        /// the network-manager link.
        /// </summary>
        private Dictionary<string, NtiUserRoleI18N> userRolesTab = new Dictionary<string, NtiUserRoleI18N>();
        
        /// <summary>
        /// True for the whole of HandleFirmwareFileUpgrade; while set, new XRC and SIP call
        /// requests are dropped without a reply, and StopAllCalls marks shutdowns as
        /// FirmwareUpgrade.
        /// </summary>
        private bool isUpgrading = false;


        /// <summary>
        /// Trimmed output of the key script, or empty when the script is missing or fails; compared
        /// with the key serial by the key-check thread and reported by HandleInfoRequest.
        /// </summary>
        private string boxSerialKey = "";
        
        /// <summary>
        /// Serial read from the hardware key on the latest pass of the key-check loop.
        /// </summary>
        private string keySerialNumber;
        /// <summary>
        /// Non-null while a key-check thread exists: StartKeyWorker returns early when it is set,
        /// and Stop joins it and clears it.
        /// </summary>
        private Thread keyCheckThread;
        /// <summary>
        /// Volatile so that the key-check thread sees Stop clearing it.
        /// </summary>
        private volatile bool runKeyCheck = false;
        /// <summary>
        /// Reported to the network manager on request; SetTimer sets it before a reboot and the
        /// timer clears it after rebootTimeoutMs.
        /// </summary>
        private bool isRebooting = false;

        private System.Timers.Timer rebootTimer = new System.Timers.Timer();
        /// <summary>
        /// 600000 ms is ten minutes, the time after which isRebooting falls back to false.
        /// </summary>
        private int rebootTimeoutMs = 600000; 

        /// <summary>
        /// Order matters: the error log starts first so the later steps can log. Folders must exist
        /// before the staged files are moved and the configuration is read, and the configuration
        /// must be loaded or defaulted before SetupSipContactLookup and SetupDefaultUserRole read
        /// it.
        /// </summary>
        private TorririxController()
        {
            TorririxErrorLog.GetInstance().Start();
            // Registers the product-code type before any configuration objects are created.
            ProductObjectCreator.SetProductType(typeof (TorririxProductCode));

            // First key reader; the key-check thread later makes its own.
            evviVel = new EvviVel();

            CreateWorkingDirs();
            // Creates the reboot-count singleton now, during construction, before any request can
            // read its Count.
            TorririxRebootCount.GetInstance();
            UpgradeNml();
            ReplaceGk();
            // If neither config.xml nor its backup loads, defaults are installed and written at
            // once, so the next start finds a file.
            if (!LoadConfigurationFile())
            {
                TorririxConfiguration.Default();
                SaveConfigurationFile();
            }
            SetupSipContactLookup();
            SetupDefaultUserRole();

            // Trimmed so that stray whitespace or line endings in the script output do not break
            // equality with the key serial.
            boxSerialKey = GetGKeyfromBox().Trim();
            isRebooting = false;
        }

        /// <summary>
        /// Runs the key script hidden with its standard output redirected, keeps the first line it
        /// prints and waits for the script to exit. Returns an empty string when the script file is
        /// missing or the process cannot be run, logging both cases.
        /// </summary>
        private string GetGKeyfromBox()
        {
            string serialNumber = "";
            if (File.Exists(KEY_FILE_LOC))
            {
                try
                {
                    Process greenBoxKey = new Process {StartInfo = new ProcessStartInfo {UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true, FileName = KEY_FILE_LOC}};
                    greenBoxKey.Start();
                    StreamReader sr = greenBoxKey.StandardOutput;
                    // Only the first output line is used; anything printed after it is ignored.
                    serialNumber = sr.ReadLine();
                    greenBoxKey.WaitForExit();
                    greenBoxKey.Close();
                }
                catch (Exception e)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Fail to excute the command process - exception : {0}", e);
                    }
                }
            }
            else
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "NO GK FILE");
                }
            }
            return serialNumber;
        }

        /// <summary>
        /// Installs a staged key script: if one exists in the install folder it replaces the copy
        /// in the util folder. Because it is a move, the staged file is gone afterwards and later
        /// constructions do nothing here. A failure is logged and construction carries on.
        /// </summary>
        private void ReplaceGk()
        {
            if (File.Exists(NEW_KEY_FILE_LOC))
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "GK file detectd.  Moving into util folder.");
                }
                try
                {
                    // File.Move throws when the destination exists, so the old script is deleted
                    // first.
                    if (File.Exists(KEY_FILE_LOC))
                    {
                        File.Delete(KEY_FILE_LOC);
                    }
                    File.Move(NEW_KEY_FILE_LOC, KEY_FILE_LOC);
                }
                catch (Exception e)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "There was a problem installing the new gk file.  Attempting to restore backup. {0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// When the role file is missing or fails to decode, seeds the table with one role built
        /// from the configured username and password, so FindUserRole has at least one entry to
        /// match.
        /// </summary>
        private void SetupDefaultUserRole()
        {
            if (!LoadUserRoleFile())
            {
                // Built from the configuration, which the constructor has already loaded or
                // defaulted.
                NtiUserRoleI18N userRole = new NtiUserRoleI18N();
                userRole.Username = TorririxConfiguration.GetInstance().Username;
                userRole.EncryptedPassword = TorririxConfiguration.GetInstance().Password;
                userRole.ModifiedDate = DateTime.UtcNow;
                userRolesTab.Add(userRole.Username, userRole);
            }
        }

        /// <summary>
        /// Starts, at most once until Stop clears keyCheckThread, a background loop that checks the
        /// hardware key. After a 60 s wait it polls once a second: a missing key stops the service
        /// and ends the thread, while a serial matching neither accepted value counts as an error.
        /// </summary>
        private void StartKeyWorker()
        {
            if (keyCheckThread != null) return;
            runKeyCheck = true;
            keyCheckThread = new Thread(() =>
            {
                // The first check waits 60 s after Start.
                Thread.Sleep(TimeSpan.FromSeconds(60));
                int errorCount = 0;
                evviVel = new EvviVel();
                while (runKeyCheck)
                {
                    // A missing key stops the service immediately, without the error count used
                    // for serial mismatches.
                    if (!evviVel.IsPresent())
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Security check failed!  Stopping Service.  Key not present.");
                        }
                        // Stop also clears runKeyCheck; the return ends this thread straight away.
                        Stop("TORRIRIX", TorririxRebootReason.ServiceControl);
                        return;
                    }

                    try
                    {
                        keySerialNumber = ReadKeySerialNumber();
                        // Two serials are accepted: the fixed literal and the one printed by the
                        // key script at construction.
                        if (keySerialNumber != "TR200050" && keySerialNumber != boxSerialKey)
                        {
                            // Post-increment compares the old value: mismatching passes one to ten
                            // see 0 to 9, and the eleventh consecutive mismatch sees 10 and calls
                            // Stop, which clears runKeyCheck so the loop ends on its next test.
                            if (errorCount++ == 10)
                            {
                                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                                {
                                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Security check failed!  Stopping Service. Key Serial Number:{0}", keySerialNumber);
                                }
                                Stop("TORRIRIX", TorririxRebootReason.ServiceControl);
                            }
                        }
                        else
                        {
                            // Any matching read resets the run of mismatches, so only eleven in a
                            // row stop the service.
                            errorCount = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Security check threw exception:{0}", e);
                        }
                    }
                    // Poll interval of one second between checks.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            });
            // A background thread does not keep the process alive at exit.
            keyCheckThread.IsBackground = true;
            keyCheckThread.Start();
        }

        /// <summary>
        /// Reads the key serial from block 0 of the key: a 4-byte big-endian length followed by
        /// that many one-byte characters. For example, header bytes 00 00 00 03 give nlen 3, and
        /// the next three bytes, each cast straight to a char, form the result. Returns an empty
        /// string when the header is missing or short, or when the length is not positive.
        /// </summary>
        private string ReadKeySerialNumber()
        {
            byte[] numLength = evviVel.ReadBlock(0, 4);
            if (numLength != null && numLength.Length == 4)
            {
                // Big-endian assembly; a first byte of 0x80 or more makes nlen negative, which the
                // next test turns into an empty result.
                Int32 nlen = (numLength[0]<<24)|(numLength[1]<<16)|(numLength[2]<<8)|(numLength[3]);
                if (nlen > 0)
                {
                    // The block is read again with the header included, so the characters start at
                    // offset 4.
                    numLength = evviVel.ReadBlock(0, 4 + nlen);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < nlen; i++)
                    {
                        sb.Append((char)numLength[i + 4]);
                    }
                    return sb.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// True while Starting or Started; the console menu thread keeps reading commands only
        /// while this holds.
        /// </summary>
        private bool IsRunning
        {
            get
            {
               return (status == TorririxController.EnumControllerStatus.Starting |
                       status == TorririxController.EnumControllerStatus.Started);
            }
        }

        /// <summary>
        /// Creates every working folder used by the controller, including the install and util
        /// folders on the drive root.
        /// </summary>
        private void CreateWorkingDirs()
        {
            CreateDir(PROGRAM_INSTALL_FILES_FOLDER);
            CreateDir(PROGRAM_DATA_FOLDER);
            CreateDir(CONFIG_FOLDER);
            CreateDir(DEBUG_FOLDER);
            CreateDir(EVENTLOG_FOLDER);
            CreateDir(CALL_LOG_FOLDER);
            CreateDir(CLIENT_FOLDER);
            CreateDir(TEMP_FOLDER_PATH);
            CreateDir(FIRMWARE_FILE_FOLDER);
            CreateDir(PROMPT_FILE_FOLDER);
            CreateDir(UTILITY_FILE_FOLDER);
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        private void CreateDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Verify IP address using adapter as index and fix if necessary.
        /// If the file specified ip address is null - Read the IP from the adapter and set it to the configuration
        /// This method is called by Start() method
        /// </summary>
        private void SetupIp()
        {
            // Each LanN entry is applied to the adapter with the same index, 1 to 6.
            TorririxConfiguration cfg = TorririxConfiguration.GetInstance();
            TorririxNetAdapterManager netAdapterManager = TorririxNetAdapterManager.GetInstance();
            // Under a debugger the adapters are left alone and only Lan1 is refreshed from the
            // first adapter.
            bool initialized = Debugger.IsAttached;
            if (!initialized)
            {
                // A configured Lan1 is pushed to adapter 1; a missing one is filled from the
                // adapter, so the next configuration save records it.
                if (cfg.Lan1 != null)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Setting Lan 1 {0}", cfg.Lan1.ToString());
                    }
                    netAdapterManager.SetIpAddress(1, cfg.Lan1);
                }
                else
                {
                    // Only the IP address is filled in; other NetIfSettings fields keep their
                    // defaults.
                    cfg.Lan1 = new NetIfSettings {IpAddress = netAdapterManager.GetIpAddressFromFirstAdapter()};
                }

                // Lan2 to Lan6 are applied only when configured and are never read back from the
                // adapters; these messages are logged at the error level.
                if (cfg.Lan2 != null)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Setting Lan 2 {0}", cfg.Lan2.ToString());
                    }
                    netAdapterManager.SetIpAddress(2, cfg.Lan2);
                }
                if (cfg.Lan3 != null)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Setting Lan 3 {0}", cfg.Lan3.ToString());
                    }         
                    netAdapterManager.SetIpAddress(3, cfg.Lan3);
                }
                if (cfg.Lan4 != null)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Setting Lan 4 {0}", cfg.Lan4.ToString());
                    }  
                    netAdapterManager.SetIpAddress(4, cfg.Lan4);
                }
                if (cfg.Lan5 != null)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Setting Lan 5 {0}", cfg.Lan5.ToString());
                    } 
                    netAdapterManager.SetIpAddress(5, cfg.Lan5);
                }
                if (cfg.Lan6 != null)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Setting Lan 6 {0}", cfg.Lan6.ToString());
                    } 
                    netAdapterManager.SetIpAddress(6, cfg.Lan6);
                }
            }
            else
            {
                // Even under a debugger, Lan1 is overwritten with the first adapter's current
                // address.
                cfg.Lan1 = new NetIfSettings { IpAddress = netAdapterManager.GetIpAddressFromFirstAdapter() };
            }
        }

        /// <summary>
        /// Returns the single controller, creating it on first use.
        /// </summary>
        public static TorririxController GetInstance()
        {
            return instance ?? (instance = new TorririxController());
        }

        /// <summary>
        /// Stops only from Started and starts only from Stopped, so a call made while Starting or
        /// Stopping does nothing. The start reuses the console mode of the previous Start.
        /// </summary>
        public void Restart(string username, TorririxRebootReason reason)
        {
            // Stop leaves status at Stopped, which lets the next test start again.
            if (status == EnumControllerStatus.Started)
            {
                Stop(username, reason);
            }
            if (status == EnumControllerStatus.Stopped)
            {
                Start(isConsoleMode);
            }
        }

        /// <summary>
        /// Restart as requested from the console, logged with the UserInput reason.
        /// </summary>
        public void Restart()
        {
            Restart("CONSOLE", TorririxRebootReason.UserInput);
        }

        /// <summary>
        /// Brings the service up only from Stopped; in any other state it just logs that the
        /// controller is already running. Steps run in order: key check and IP setup, debug
        /// outputs, logs, firewall entry, site list, streaming server and pipe, SIP server with a
        /// loopback invite, boot event, network manager, then Started. LoadSiteList throws if sites
        /// are already loaded, and Stop empties the registry so each Start can load them again.
        /// Exceptions are logged and rethrown.
        /// </summary>
        public void Start(bool isConsoleModeEnabled)
        {
            try
            {
                if (status == EnumControllerStatus.Stopped)
                {
                    if (!Debugger.IsAttached)
                    {
                        // Skipped under a debugger, so no key-check thread runs while debugging.
                        StartKeyWorker();
                    }
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Starting controler.");
                    if (!Debugger.IsAttached)
                    {
                        // Adapter addresses are set before any listener starts.
                        SetupIp();
                    }
                    // Starting is set before the console thread is created, so that thread's
                    // IsRunning loop does not end at once.
                    status.Value = EnumControllerStatus.Starting;
                    // Kept for Restart.
                    isConsoleMode = isConsoleModeEnabled;

                    //START DEBUG
                    debug.IsOn = true;
                    if (isConsoleMode)
                    {
                        // Synchronized because many threads write debug lines to the console at
                        // the same time.
                        debug.RegisterOutput(TextWriter.Synchronized(Console.Out));
                        // Foreground thread that reads console commands until IsRunning turns
                        // false.
                        new Thread(ShowConsoleMenu).Start();
                    }
                    // Debug lines also go to a TCP output in every mode.
                    debug.RegisterOutput(new DebugOutputTcp());
                    // Turns every debug level on.
                    debug.SetAll(true);
                    
                    //END DEBUG

                    TorririxEventLog.GetInstance().Start();
                    // Call records written by OnSessionStateChange go to this log.
                    TorririxCallLog.GetInstance().Start();

                    
                    //Windows Firewall
                    WindowsFirewall.GetInstance().AddApp("TORRIRIX Call Controller", Application.ExecutablePath);

                    //Load site list
                    LoadSiteList();

                    
                    //Start Streaming server
                    StartStreamingServer();
                    // Subscribed before the pipe starts so that no early message is missed; Stop
                    // unsubscribes.
                    TorririxNamedPipeServer.GetInstance().OnData += OnStreamingServerMessage;
                    TorririxNamedPipeServer.GetInstance().Start ();

                    //Start sip server
                    TorririxSipServer.GetInstance().OnSipInviteReceived += HandleSipInvite;
                    // The invite handler is attached first so invites arriving right after start
                    // are handled.
                    TorririxSipServer.GetInstance().Start();
                    
                    //force listening udp sockets
                    var sipMsg = InviteRequest.CreateInviteRequest(new SipUri("sip:10@127.0.0.1"));
                    // A minimal SIP INVITE is built for the controller's own loopback address.
                    sipMsg.AddHeader(new ContentTypeHeaderField());
                    // Minimal SDP body so the invite is well formed; its values are never used,
                    // because the controller rejects this invite.
                    sipMsg.Body = Encoding.ASCII.GetBytes("v=0\r\n" +
                                                              "o=- 614698 614698 IN IP4 127.0.0.1\r\n" +
                                                              "s=-\r\n" +
                                                              "c=IN IP4 127.0.0.1\r\n" +
                                                              "t=0 0\r\n" +
                                                              "m=audio 16410 RTP/AVP 0\r\n" +
                                                              "a=rtpmap:0 PCMU/8000\r\n" +
                                                              "a=ptime:30\r\n" +
                                                              "a=sendrecv\r\n");
                    // HandleSipInvite recognises this Call-ID, rejects the invite and shuts its
                    // session down without creating a call.
                    sipMsg.CallId.CallId = "HELLO!";
                    // Sent to the first configured SIP listen port on loopback, so SipListenPorts
                    // must have at least one entry here.
                    TorririxSipServer.GetInstance().SendDirect(sipMsg, new IPEndPoint(IPAddress.Parse("127.0.0.1"), TorririxConfiguration.GetInstance().SipListenPorts[0].Port));
                    //end force listening udp sockets

                    TorririxEventLog.GetInstance().Log(new TorririxEventLogBootEvent
                    {
                        Time = DateTime.UtcNow,
                        TorririxVersion = TorririxVersion.DisplayVersion,
                        Status = TorririxBootStatus.Starting
                    });
                    // Logged at the general level, which SetAll has just turned on.
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "TORRIRIX CONTROLLER VERSION {0} Now Running. All Debug On.", TorririxVersion.DisplayVersion);
                    //Start NTI manager TCP listen
                    netManager = new NtiServerNetManager
                    {
                        AcceptSocketPort = TorririxConfiguration.GetInstance().NetworkManagerConnectionPort
                    };
                    // Under a debugger the network manager gets no serial port.
                    if (!Debugger.IsAttached)
                    {
                        netManager.ComPort = NET_MANAGER_SERIAL_PORT;
                    }
                                               
                    // All four handlers are attached before netManager.Start, so login and token
                    // requests find handlers from the first connection.
                    netManager.OnAuthRequest += NetManagerOnAuthRequest;
                    netManager.OnBeforeTokenIssued += NetManagerOnBeforeTokenIssued;
                    netManager.OnNtiConnection += NetManagerOnNtiConnection;
                    netManager.OnRebootStatusRequest += NetManagerOnRebootStatusRequest;
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "started ping!!!");
                    }
                    // From here network-manager connections can arrive and reach
                    // NetManagerOnNtiConnection.
                    netManager.Start();

                    // Started is set only after every component is up.
                    status.Value = EnumControllerStatus.Started;
                    // Runs after every component is up; see StopRemoteDesktopCon.
                    StopRemoteDesktopCon();
                }
                else
                {
                    // Reached when status is anything but Stopped, including Starting and
                    // Stopping.
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Unable to start TORRIRIX CONTROLLER VERSION {0} Already Running!", TorririxVersion.DisplayVersion);
                }
            }
            catch (Exception e)
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Exception starting TORRIRIX Controller:" + e);
                }
                throw;
            }
        }
        /// <summary>
        /// Turns off the Windows Firewall "remote desktop" rule group and sets fDenyTSConnections
        /// to 1, which refuses Terminal Server connections.
        /// </summary>
        private void StopRemoteDesktopCon()
        {
            // netsh and reg are launched and not waited on, so Start does not wait for either
            // command to finish.
            RunCommand("netsh", @"advfirewall firewall set rule group=""remote desktop"" new enable = no");
            RunCommand("reg", @" add ""HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Terminal Server"" /v fDenyTSConnections /t REG_DWORD /d 1 /f");
        }
        /// <summary>
        /// Launches a program hidden and returns without waiting for it or reading its exit code.
        /// </summary>
        private void RunCommand(string filename, string arguments)
        {
            var p = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    Verb = "runas",
                    FileName = filename,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            p.Start();
        }
        /// <summary>
        /// Tells the network manager whether a reboot is under way.
        /// </summary>
        private void NetManagerOnRebootStatusRequest(object sender, NtiRebootStatusRequestEventArg args)
        {
            args.IsRebooting = isRebooting;
        }
        
        #region ConsoleMenu
        /// <summary>
        /// Console command loop: "q" in any case stops the controller with the ConsoleInsert
        /// reason, and every other line, lower-cased, goes to the debug command parser.
        /// </summary>
        private void ShowConsoleMenu()
        {
            while(IsRunning)
            {
                // ReadLine returns null at end of input; such a result is skipped and the loop
                // continues while the controller runs.
                string cmd = Console.ReadLine();
                if (cmd != null)
                {
                    string temp = cmd.ToLower();
                    // Stop sets Stopping, so IsRunning is false and the loop ends after this pass.
                    if (temp == "q")
                    {
                        Stop("CONSOLE", TorririxRebootReason.ConsoleInsert);
                    }
                    else
                    {
                        debug.ParseDebugCommand(temp);
                    }
                }
            }
        }
        #endregion

        #region STREAMING SERVER CONTROL COMPONENT

        #region MESSAGE HANDLING

        /// <summary>
        /// Pipe message entry point, run under controlLock; only XssEvent messages are handled and
        /// all other opcodes are ignored.
        /// </summary>
        private void OnStreamingServerMessage(TorririxStreamingServerMessage msg)
        {
            lock (controlLock)
            {
                switch (msg.OpCode)
                {
                    case (int)XssProtocol.XssEvent:
                        HandleXssEvent((XssEvent)msg);
                        break;
                }
            }
        }

        /// <summary>
        /// Sends a streaming-server event to the session it belongs to. Sessions that implement
        /// IStreamingServerUser are copied under the list lock, and the first one whose
        /// StreamingServerId bytes equal the event's ServerId, compared element by element, is
        /// called after the lock is released. An event with no matching session is dropped.
        /// </summary>
        private void HandleXssEvent(XssEvent xssEvent)
        {
            List<IStreamingServerUser> users = new List<IStreamingServerUser>();
            lock (activeSessions)
            {
                users.AddRange(activeSessions.FindAll(item => item is IStreamingServerUser).ConvertAll(item => (IStreamingServerUser)item));
            }
            // Sessions without a StreamingServerId are skipped rather than compared.
            IStreamingServerUser requestedUser = users.Find(item => item.StreamingServerId != null && item.StreamingServerId.SequenceEqual(xssEvent.ServerId));
            if (requestedUser != null)
            {
                requestedUser.OnStreamingServerMessage(xssEvent);
            }
        }
        #endregion

        /// <summary>
        /// Returns a transaction on the shared named-pipe server.
        /// </summary>
        public TorririxNamedPipeServer.TorririxNpsTransaction GetStreamingServerTransaction()
        {
            return TorririxNamedPipeServer.GetInstance().GetTransaction();
        }
        #endregion

        /// <summary>
        /// Takes the service down. The SIP server stops before sessions end, sites are disconnected
        /// and both registries emptied before StopAllCalls, and logs and debug outputs stop only
        /// after the final events are written. status is Stopping for the whole time and Stopped at
        /// the end.
        /// </summary>
        public void Stop(string username, TorririxRebootReason reason)
        {
            //log event
            TorririxEventLog.GetInstance().Log(new TorririxEventLogRebootEvent
            {
                Account = new TorririxUserAccount { User = username },
                Reason = reason,
                Time = DateTime.UtcNow
            });
            // Still reaches the debug outputs; they are removed further down.
            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "TORRIRIX Shutting down...");

            // Cleared first so the key-check thread leaves its loop and cannot call Stop again.
            runKeyCheck = false;
            // No key worker runs under a debugger, nor after a first Stop
            if (keyCheckThread != null)
            {
                // Waits at most 10 s; the thread leaves its loop the next time it tests
                // runKeyCheck.
                keyCheckThread.Join(TimeSpan.FromSeconds(10));
            }
            // Cleared so that the next Start can create a new key-check thread.
            keyCheckThread = null;

            // Stopping makes IsRunning false, so the console loop ends after its current read.
            status.Value = EnumControllerStatus.Stopping;
            StopStreamingServer();
            //close pipe
            TorririxNamedPipeServer.GetInstance().OnData -= OnStreamingServerMessage;
            // The handler is removed before the pipe shuts down, so no message reaches
            // OnStreamingServerMessage after this.
            TorririxNamedPipeServer.GetInstance().ShutDown();
            
            
            //sip stop THIS MUST GO BEFORE ACTIVE SESSIONS ARE STOPPED!
            TorririxSipServer.GetInstance().OnSipInviteReceived -= HandleSipInvite;
            // Stopped before the sessions, as the comment above requires; the invite handler is
            // removed first.
            TorririxSipServer.GetInstance().Stop();

            // Saves the configuration, including values filled in at runtime such as Lan1 from
            // SetupIp.
            SaveConfigurationFile();
            //kill all sites
            lock (siteUnitLock)
            {
                // ToList takes a copy, so the loop does not enumerate the dictionary while working
                // on its sites.
                siteRegistry.Values.ToList().ForEach(site =>
                {
                    site.Disconnect();
                    site.OnSiteConnection -= OnSiteConnectionEvent;
                    site.OnTcMessage -= OnSiteMessage;
                });
                // Emptying both registries lets LoadSiteList run on the next Start; registrations
                // are rebuilt from the sites' next messages.
                siteRegistry.Clear();
                unitRegistry.Clear();
            }

            //close all XRC calls
            TorririxCallLog.GetInstance().Stop();
            // Ends every remaining session with ServiceShutdown, or with FirmwareUpgrade while
            // isUpgrading is set.
            StopAllCalls();

            // Written before the event log stops below.
            TorririxEventLog.GetInstance().Log(new TorririxEventLogBootEvent
            {
                Time = DateTime.UtcNow,
                TorririxVersion = TorririxVersion.DisplayVersion,
                Status = TorririxBootStatus.Stopping
            });

            TorririxEventLog.GetInstance().Stop();
            TorririxDebug.GetInstance().StopDebugFileWriter();

            // After this, debug lines have no outputs until the next Start registers them.
            TorririxDebug.GetInstance().UnregisterAllOutputs();
            // A first Stop has already stopped it
            if (netManager != null)
            {
                // netManager is null when Stop runs a second time without a Start in between.
                netManager.Stop();
            }
            netManager = null;
            // Only now can Start or Restart bring the service up again.
            status.Value = EnumControllerStatus.Stopped; 
        }

        #region STREAMINGSERVER COMPONENT 
        /// <summary>
        /// Forwards a message to the streaming server through the shared named pipe.
        /// </summary>
        public void StreamingServerSend(TorririxStreamingServerMessage msg)
        {
            TorririxNamedPipeServer.GetInstance().Send(msg);
        }
        #endregion

        #region CONFIGURATION
        /// <summary>
        /// Returns true only when TorririxConfiguration.Load accepts a file. If config.xml exists
        /// it is loaded. If that throws, the backup replaces it and the load is retried once; if
        /// Load simply returns false, the result is false with no restore. If only oldconfig.xml
        /// exists, it is moved into place and loaded. With neither file the result is false.
        /// </summary>
        public bool LoadConfigurationFile()
        {
            bool isFileSuccessfullyRead = false;
            if (File.Exists(CONFIG_FILE_LOC))
            {
                // Opened read-only with FileMode.Open; the stream is closed inside the catch
                // before any recovery.
                using (var fs = new BufferedStream(new FileStream(CONFIG_FILE_LOC, FileMode.Open)))
                {
                    try
                    {
                        isFileSuccessfullyRead = TorririxConfiguration.Load(fs);
                    }
                    catch (Exception e)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error trying to load the configuration file.  It's borked. {0}", e.ToString());
                        }

                        // Closed here, inside the using block, so RestoreOldConfigurationFile can
                        // delete config.xml without the open handle blocking it.
                        fs.Close();
                        if (RestoreOldConfigurationFile())
                        {
                            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                            {
                                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Restored the old file, trying to use it instead...");
                            }
                            // RestoreOldConfigurationFile has already moved the backup away, so
                            // this delete finds no file; File.Delete does not throw for a missing
                            // file.
                            File.Delete(OLD_CONFIG_FILE_LOC);
                            // The retry cannot repeat forever: the backup is gone, so a second
                            // exception finds nothing to restore and returns false.
                            return LoadConfigurationFile();
                        }
                    }
                }
            }
            else if (File.Exists(OLD_CONFIG_FILE_LOC))
            {
                // Covers a save that moved config.xml to the backup but never wrote a new one.
                if (RestoreOldConfigurationFile())
                {
                    isFileSuccessfullyRead = LoadConfigurationFile();
                }
            }
            return isFileSuccessfullyRead;
        }


        /// <summary>
        /// Moves oldconfig.xml back to config.xml and reports whether a backup was there.
        /// config.xml is deleted first in every case, so without a backup the call leaves neither
        /// file and returns false.
        /// </summary>
        private bool RestoreOldConfigurationFile()
        {
            bool restorationSuccessful = false;
            if (File.Exists(CONFIG_FILE_LOC))
            {
                File.Delete(CONFIG_FILE_LOC);
            }

            if (File.Exists(OLD_CONFIG_FILE_LOC))
            {
                // A move rather than a copy, so at most one backup exists, and after a restore
                // there is none.
                File.Move(OLD_CONFIG_FILE_LOC, CONFIG_FILE_LOC);
                restorationSuccessful = true;
            }
            return restorationSuccessful;
        }

        /// <summary>
        /// Rotates config.xml into oldconfig.xml, dropping any earlier backup, so only one previous
        /// version is kept.
        /// </summary>
        private void BackupConfigFile()
        {
            if (File.Exists(OLD_CONFIG_FILE_LOC))
            {
                // File.Move throws if the destination exists, so the old backup goes first.
                File.Delete(OLD_CONFIG_FILE_LOC);
            }
            if (File.Exists(CONFIG_FILE_LOC))
            {
                File.Move(CONFIG_FILE_LOC, OLD_CONFIG_FILE_LOC);
            }
        }

        /// <summary>
        /// Writes the current configuration: the previous file becomes the backup, then a fresh
        /// config.xml is written. If writing throws, the backup is moved back as config.xml.
        /// </summary>
        public void SaveConfigurationFile()
        {
            BackupConfigFile();
            if (File.Exists(CONFIG_FILE_LOC))
            {
                // Normally absent already, since BackupConfigFile moved it; this covers a move
                // that did not happen.
                File.Delete(CONFIG_FILE_LOC);
            }
            try
            {
                // With the file gone, OpenOrCreate always starts an empty file, so no old content
                // is left at the end.
                using (var fs = new BufferedStream(new FileStream(CONFIG_FILE_LOC, FileMode.OpenOrCreate)))
                {
                    TorririxConfiguration.GetInstance().SaveToFile(fs);
                }
            }
            catch (Exception e)
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error saving configuration file. {0}", e.ToString());
                }
                // A half-written config.xml is deleted and replaced by the backup.
                RestoreOldConfigurationFile();
            }
        }
        #endregion
        
        #region XRC CONNECTIONS
        /// <summary>
        /// Handles every message from an XRC site under controlLock; sender is the site that raised
        /// the event. Registration messages update the unit registry. Call disconnect and response
        /// messages go to every interconnect session, each of which decides whether the message is
        /// its own. Opcodes not listed are ignored.
        /// </summary>
        private void OnSiteMessage(object sender, XrcTcMsg msg)
        {
            lock (controlLock)
            {
                // Reads as (msg is XrcTcKeepAlive) == false, so only keep-alives are left out of
                // the message log.
                if (msg is XrcTcKeepAlive == false)
                {
                    if (debug[DebugLvl.XRC_MSG])
                        debug.LogLine(DebugLvl.XRC_MSG, "XRC Message:{0} Site:{1}", msg.ToString(), sender.ToString());
                }
                switch (msg.OpCode)
                {
                    case XrcTcMsgOpCode.SuReg:
                        if (debug[DebugLvl.XRC_REG])
                            debug.LogLine(DebugLvl.XRC_REG, String.Format("Received XrcTcSuReg - [{0}] SiteId:{1} ",
                                                                        msg, ((XrcSite)sender).SiteId));
                        HandleUnitReg((XrcSite)sender, (XrcTcSuReg)msg);
                        break;
                    case XrcTcMsgOpCode.UnitDereg:
                        if (debug[DebugLvl.XRC_REG])
                            debug.LogLine(DebugLvl.XRC_REG, String.Format("Received XrcTcUnitDereg - [{0}] SiteId:{1} ",
                                                                        msg, ((XrcSite)sender).SiteId));
                        HandleDeregistration((XrcSite)sender, (XrcTcUnitDereg)msg);
                        break;
                    case XrcTcMsgOpCode.MassReg:
                        if (debug[DebugLvl.XRC_REG])
                            debug.LogLine(DebugLvl.XRC_REG, String.Format("Received XrcTcMassReg - [{0}] SiteId:{1} ",
                                                                        msg, ((XrcSite)sender).SiteId));
                        HandleMassReg((XrcSite)sender, (XrcTcMassReg)msg);
                        break;
                    case XrcTcMsgOpCode.NetCallRequest:
                        HandleNetCallRequest((XrcSite)sender, (XrcTcNetCallRequest)msg);
                        break;
                    case XrcTcMsgOpCode.NetCallDisconnect:
                        // Copied under the list lock and called after it is released, still inside
                        // controlLock.
                        List<TorririxInterconnectSession> results = new List<TorririxInterconnectSession>();
                        lock (activeSessions)
                        {
                            results.AddRange(activeSessions.FindAll(item => item is TorririxInterconnectSession).ConvertAll(item => (TorririxInterconnectSession)item));
                        }
                        results.ForEach(item => item.HandleXrcNetCallDisconnect((XrcSite)sender, (XrcTcNetCallDisconnect)msg));
                        break;
                    case XrcTcMsgOpCode.NetCallResponse:
                        List<TorririxInterconnectSession> searchResults = new List<TorririxInterconnectSession>();
                        lock (activeSessions)
                        {
                            searchResults.AddRange(activeSessions.FindAll(item => item is TorririxInterconnectSession).ConvertAll(item => (TorririxInterconnectSession)item));
                        }
                        searchResults.ForEach(item => item.HandleXrcNetCallResponse((XrcSite)sender, (XrcTcNetCallResponse)msg));
                        break;
                    case XrcTcMsgOpCode.CallInfo:
                        HandleCallInfo((XrcSite)sender, (XrcTcCallInfo)msg);
                        break;
                }
            }
        }

        private void HandleCallInfo(XrcSite xrcSite, XrcTcCallInfo callInfo)
        {
            lock (activeSessions)
            {
            }
        }

        /// <summary>
        /// Handles a radio's request for an outbound private call. During an upgrade the request is
        /// dropped with no reply. A radio that already has an outbound private session gets an
        /// Error reply, and so does a request when the SIP server returns no outbound session.
        /// Otherwise a session is created, given IPSC and PCM ports and added, and the reply
        /// carries Incall and the IPSC port.
        /// </summary>
        private void HandleNetCallRequest(XrcSite xrcSite, XrcTcNetCallRequest xrcNetCallRequest)
        {
            if (isUpgrading)
            {
                return;
            }

            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine("unknown", "unknown", TorririxCallType.OutboundPrivate, "Received XRC request for Outbound Private Call: {0}", xrcNetCallRequest.ToString());
            }

            // MessageId and the radio are copied so the site can match the reply to its request.
            XrcTcNetCallResponse resp = new XrcTcNetCallResponse();
            resp.Source = xrcNetCallRequest.Radio;
            resp.MessageId = xrcNetCallRequest.MessageId;

            lock (activeSessions)
            {
                // Only one outbound private session is allowed per radio id; a second request for
                // the same radio is refused.
                foreach (TorririxSession session in activeSessions)
                {
                    var interconnect = session as TorririxOutboundPrivateInterconnect;
                    if (interconnect != null)
                    {
                        if (interconnect.UnitId == xrcNetCallRequest.Radio.Id)
                        {
                            if (debug[DebugLvl.TORRIRIX_CLP])
                            {
                                debug.LogClpLine("unknown", "unknown", TorririxCallType.OutboundPrivate, "No Resources Available for request {0}.  Return error.", xrcNetCallRequest.ToString());
                            }
                            resp.Result = TcCallRequestResultCode.Error;
                            xrcSite.Send(resp);
                            return;
                        }
                    }
                }
            }

            // A null session means no SIP resource is free and the request is answered with Error.
            SipOutboundSession sipOut = TorririxSipServer.GetInstance().GetOutboundSession();
            if (sipOut != null)
            {
                var inter = new TorririxOutboundPrivateInterconnect(sipOut, TorririxConfiguration.GetInstance().TorririxUnitId, xrcNetCallRequest.Radio, xrcSite, xrcNetCallRequest.Port);
                // IPSC and PCM ports are taken from the shared allocator; the IPSC port is the one
                // returned to the site.
                inter.AssignedIpscInUdpPort = torririxPort.AssignIpscPort(inter);
                inter.AssignedPcmInUdpPort = torririxPort.AssignPcmPort(inter);
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(sipOut.CallId, inter.CallId, TorririxCallType.OutboundPrivate, "Created Outbound Private Interconnect Session for Request {0}", inter.ToString());
                }

                // OnSessionStateChange acts only on Shutdown, which removes the session and writes
                // its call record.
                inter.State = TorririxSessionState.Incall;
                inter.OnStateChange += OnSessionStateChange;
                lock (activeSessions)
                {
                    activeSessions.Add(inter);
                }
                // Tells the site which local UDP port to send this call's IPSC traffic to.
                resp.Port = inter.AssignedIpscInUdpPort;
                resp.Result = TcCallRequestResultCode.Incall;
            }
            else
            {
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine("unknown", "unknown", TorririxCallType.OutboundPrivate, "No Resources Available for request {0}.  Return error.", xrcNetCallRequest.ToString());
                }

                resp.Result = TcCallRequestResultCode.Error;
            }
            xrcSite.Send(resp);
        }

        /// <summary>
        /// Handles a site's connection changes under controlLock and logs every change. On
        /// Disconnected or Error, every interconnect session is told the site is gone. Then each
        /// registered SU whose site is this one, and each registered group that lists this site, is
        /// deregistered from it. Connected only produces the log entries.
        /// </summary>
        private void OnSiteConnectionEvent(XrcSite xrcSite, SiteConnectionStatus siteConStatus)
        {
            lock (controlLock)
            {
                //log event
                TorririxEventLog.GetInstance().Log(new TorririxEventLogConnectionEvent
                {
                    EndPoint = xrcSite.HostAddress,
                    IsConnected = (siteConStatus == SiteConnectionStatus.Connected),
                    SiteId = xrcSite.SiteId,
                    Time = DateTime.UtcNow
                });
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_CON])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CON, "Site Connection:{0}-{1} {2}", xrcSite.NetworkId, xrcSite.SiteId, siteConStatus);
                }

                switch (siteConStatus)
                {
                    case SiteConnectionStatus.Disconnected:
                    case SiteConnectionStatus.Error:
                        var results = new List<TorririxInterconnectSession>();
                        lock (activeSessions)
                        {
                            results.AddRange(activeSessions.FindAll(item => item is TorririxInterconnectSession).ConvertAll(item => (TorririxInterconnectSession)item));
                        }
                        results.ForEach(item => item.HandleXrcSiteDisconnect(xrcSite));
                        lock(siteUnitLock)
                        {
                            foreach(string key in unitRegistry.Keys)
                            {
                                // Only record contents change inside the loop, never the
                                // dictionary's keys, so iterating Keys stays valid.
                                TorririxUnitRegRecord result = unitRegistry[key];
                                if(result.IsRegistered())
                                {
                                    if (result is TorririxSuRegRecord)
                                    {
                                        // An SU is registered at one site at a time; a group can
                                        // be registered at several, hence the Contains check
                                        // below.
                                        if (((TorririxSuRegRecord)result).RegisteredSite == xrcSite)
                                        {
                                            result.Deregister(xrcSite);
                                        }
                                    }
                                    else if ((result is TorririxGroupRegRecord))
                                    {
                                        if (((TorririxGroupRegRecord)result).RegisteredSites.Contains(xrcSite))
                                        {
                                            result.Deregister(xrcSite);    
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
        #endregion

        #region DEBUG
        /// <summary>
        /// Lists every registration record, one ToString line each, between UnitRegistry tags,
        /// taken under siteUnitLock.
        /// </summary>
        public string DebugPrintUnitRegistry()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<UnitRegistry>");
            lock (siteUnitLock)
            {
                foreach (TorririxUnitRegRecord record in unitRegistry.Values)
                {
                    sb.AppendLine(record.ToString());
                }
            }
            sb.Append("</UnitRegistry>");
            return sb.ToString();
       }

        /// <summary>
        /// Lists every known site, one ToString line each, between SiteRegistry tags.
        /// </summary>
        public string DebugPrintSiteRegistry()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<SiteRegistry>");
            lock (siteRegistry)
            {
                foreach (XrcSite site in siteRegistry.Values)
                {
                    sb.AppendLine(site.ToString());
                }
            }
            sb.Append("</SiteRegistry>");
            return sb.ToString();
        }

        /// <summary>
        /// Lists every live session, one ToString line each, taken under the list lock.
        /// </summary>
        public string DebugPrintRunningSessions()
        {
            StringBuilder sb = new StringBuilder();
            lock (activeSessions)
            {
                foreach (TorririxSession item in activeSessions)
                {
                    sb.AppendLine(item.ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lists every SIP gateway known to the SIP server, one line each.
        /// </summary>
        public string DebugPrintSipResources()
        {
            StringBuilder sb = new StringBuilder();
            var resources = TorririxSipServer.GetInstance().GetAllSipGateways();
            resources.ForEach(res => sb.AppendLine(res.ToString()));
            return sb.ToString();
        }

        /// <summary>
        /// Debug aid that delivers a dial string to the first outbound private session found, as if
        /// the radio had overdialed; it does nothing when there is none.
        /// </summary>
        public void TestOverdial(string odString)
        {
            XrcTcDialString dialString = new XrcTcDialString();
            dialString.DialString = odString;

            foreach (var item in activeSessions)
            {
                TorririxOutboundPrivateInterconnect x = item as TorririxOutboundPrivateInterconnect;
                if (x != null)
                {
                    x.OnReceivedOverdial(dialString);
                    break;
                }
            }
        }

        /// <summary>
        /// Ends every live session: interconnects through Shutdown with NormalShutdown, other
        /// sessions by setting State to Shutdown. The description is FirmwareUpgrade while
        /// isUpgrading is set and ServiceShutdown otherwise.
        /// </summary>
        public void StopAllCalls()
        {
            List<TorririxSession> copy;
            lock (activeSessions)
            {
                // The loop runs over a copy because a session reaching Shutdown is removed from
                // activeSessions by OnSessionStateChange.
                copy = new List<TorririxSession>(activeSessions);
            }

            foreach (TorririxSession s in copy)
            {
                if (s is TorririxInterconnectSession)
                {
                    if (isUpgrading)
                    {
                        ((TorririxInterconnectSession) s).Shutdown(TorririxSessionShutdownReason.NormalShutdown,
                                                              TorririxCallStatusDescription.FirmwareUpgrade);
                    }
                    else
                    {
                        ((TorririxInterconnectSession) s).Shutdown(TorririxSessionShutdownReason.NormalShutdown,
                                                              TorririxCallStatusDescription.ServiceShutdown);
                    }
                }
                else
                {
                    if (isUpgrading)
                    {
                        s.State = TorririxSessionState.Shutdown;
                        s.ShutdownDescription = TorririxCallStatusDescription.FirmwareUpgrade;
                    }
                    else
                    {
                        s.State = TorririxSessionState.Shutdown;
                        s.ShutdownDescription = TorririxCallStatusDescription.ServiceShutdown;
                    }
                }
            }
        }

        /// <summary>
        /// Debug aid that times BlockPlayWave on the first interconnect session and returns the
        /// elapsed milliseconds; the result is near zero when there is none.
        /// </summary>
        public long DebugPlayWave(uint waveId)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            foreach (var item in activeSessions)
            {
                TorririxInterconnectSession x = item as TorririxInterconnectSession;
                if (x != null)
                {
                    x.BlockPlayWave(waveId);
                    break;
                }
            }
            sw.Stop();
            return sw.ElapsedMilliseconds;
        }
        #endregion

        /// <summary>
        /// Rebuilds the alias lookup from the configured SIP contacts, copying the list under its
        /// own lock; a duplicate alias makes Dictionary.Add throw.
        /// </summary>
        private void SetupSipContactLookup()
        {
            sipContactDict.Clear();
            List<SipContactLookupEntry> copy;
            lock (TorririxConfiguration.GetInstance().SipContacts)
            {
                copy = new List<SipContactLookupEntry>(TorririxConfiguration.GetInstance().SipContacts);
            }
            foreach (SipContactLookupEntry item in copy)
            {
                sipContactDict.Add(item.Alias, item);
            }
        }

        //we can access this within multiple threads and sessions because it is read only...no locking required
        public SipContactLookupEntry FindSipContact(string alias)
        {
            // Null when the alias is unknown; an exact, case-sensitive key match is needed.
            SipContactLookupEntry result = null;
            if (sipContactDict.ContainsKey(alias))
            {
                result = sipContactDict[alias];
            }
            return result;
        }


        #region SIP
        
        /// <summary>
        /// Routes an incoming SIP invite under controlLock, by target type, to the group, SU or
        /// prompt handler. The loopback probe sent by Start is rejected first, and invites of any
        /// other target type are left unanswered.
        /// </summary>
        private void HandleSipInvite(TorririxSipInboundSession inv)
        {
            lock (controlLock)
            {
                // Matches the Call-ID set on the probe invite in Start.
                if (inv.CallId == "HELLO!")
                {
                    inv.RejectRequest(); //reject request, this is a noop used to open udp sockets
                    inv.State = SipSessionState.Shutdown;
                    return;
                }

                if (inv.InviteTargetType == UnitType.Group)
                {
                    HandleInboundGroupCallRequest(inv);
                }
                else if (inv.InviteTargetType == UnitType.Su)
                {
                    HandleInboundPrivateCallRequest(inv);
                }
                else if (inv.InviteTargetType == UnitType.Prompt)
                {
                    HandleInboundPromptRequest(inv);
                }
            }
        }

        /// <summary>
        /// Starts a prompt session for an inbound call. It gets only a PCM port here, and its IPSC
        /// port is assigned when it later becomes an interconnect. While upgrading the invite is
        /// dropped without a reply.
        /// </summary>
        private void HandleInboundPromptRequest(TorririxSipInboundSession inv)
        {
            if (isUpgrading)
            {
                return;
            }

            // Logged without checking whether the debug level is on.
            debug.LogLine(DebugLvl.TORRIRIX_CLP, "Inbound Prompt Request: Media To:{0}", inv.OutMediaPort);


            var prInt = new TorririxPromptInterconnectSession(inv);
            prInt.AssignedPcmInUdpPort = torririxPort.AssignPcmPort(prInt);
            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine(inv.CallId, prInt.CallId, TorririxCallType.Unknown, "Creating Prompt Session for Inbound SIP Reqeust {0}", prInt.ToString());
            }

            prInt.State = TorririxSessionState.Incall;
            prInt.OnStateChange += OnSessionStateChange;
            lock (activeSessions)
            {
                activeSessions.Add(prInt);
            }            
        }

        /// <summary>
        /// Turns a prompt session that has collected a target id into an inbound private
        /// interconnect. Locks are taken in the order controlLock, siteUnitLock, then the session
        /// list. The SU must be registered and not already in an inbound private call, or the
        /// caller is rejected with prompts. While upgrading the request is ignored.
        /// </summary>
        public void HandleInboundPrivateCallRequest(TorririxPromptInterconnectSession req)
        {
            lock (controlLock)
            {
                if (isUpgrading)
                {
                    return;
                }

                lock (siteUnitLock)
                {
                    // IsRegistered goes through GetUnitRecord, which creates a record for an
                    // unseen id; such a record is not reported as registered here.
                    if (IsRegistered(UnitType.Su, req.TargetId))
                    {
                        // After a positive IsRegistered the record exists, so the null case can
                        // only come from a record of another type.
                        var targetUnit = GetUnitRecord(UnitType.Su, req.TargetId) as TorririxSuRegRecord;
                        if (targetUnit == null)
                        {
                            if (debug[DebugLvl.TORRIRIX_CLP])
                            {
                                debug.LogClpLine(req.sipSession != null ? req.sipSession.CallId : "unknown", req.CallId, req.SelectedCallType, "SU REG SUDDENLY NULL");
                            }
                            req.RejectRequest();
                            return;
                        }

                        //check for allready inbound reqeusts 
                        TorririxSession res;
                        // A lock without braces covers only the next statement, the Find.
                        lock (activeSessions)
                        res = activeSessions.Find(x => x is TorririxInboundPrivateInterconnect && ((TorririxInboundPrivateInterconnect)x).UnitId == req.TargetId);
                        // The unit already has an inbound private call, so the caller hears the
                        // not-available prompt.
                        if (res != null)
                        {
                            req.RejectRequest(TorririxStreamingServerMessage.PROMPT_RADIO_NOT_AVAILABLE);
                            return;
                        }

                        //live sip adapter now becomes local interconnect
                        var sipIn = (TorririxSipInboundSession) req.sipSession;
                        sipIn.TargetId = req.TargetId;
                        var inter = new TorririxInboundPrivateInterconnect(req, TorririxConfiguration.GetInstance().TorririxUnitId, targetUnit.RegisteredSite);
                        // Only an IPSC port is assigned here; the new interconnect is built from
                        // the prompt session, which already has a PCM port.
                        inter.AssignedIpscInUdpPort = torririxPort.AssignIpscPort(inter);
                        inter.UserPin = req.UserPin;
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(req.sipSession != null ? req.sipSession.CallId : "unknown", req.CallId, req.SelectedCallType, "Prompt Session now changed to Inbound Private Interconnect: {0}", inter.ToString());
                        }                        
                        inter.State = TorririxSessionState.Incall;
                        inter.OnStateChange += OnSessionStateChange;
                        lock (activeSessions)
                        {
                            activeSessions.Add(inter);
                        }
                    }
                    else
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(req.sipSession != null ? req.sipSession.CallId : "unknown", req.CallId, req.SelectedCallType, "Session failed.  Unit not registered.");
                        }
                        TorririxEventLog.GetInstance().Log(new TorririxEventLogCallFailedEvent
                        {
                            Record = CreateCallRecord(req),
                            Description = "SU not registered",
                            Time = DateTime.UtcNow
                        });
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_CLP])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_WARN, "Request SU not registered. {0}", req.TargetId);
                        }
                        // Two prompts are queued: not available, then goodbye.
                        req.RejectRequest(TorririxStreamingServerMessage.PROMPT_RADIO_NOT_AVAILABLE, TorririxStreamingServerMessage.PROMPT_GOODBYE);
                    }
                }
            }
        }

        /// <summary>
        /// Handles an SIP invite aimed directly at an SU. It reads unitRegistry without creating
        /// records. A missing record, or one with no registered site, is logged as a failed call
        /// and rejected. A unit already in an inbound private call rejects the new caller.
        /// Otherwise an interconnect with both ports is added.
        /// </summary>
        private void HandleInboundPrivateCallRequest(TorririxSipInboundSession inv)
        {
            if (isUpgrading)
            {
                return;
            }

            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "Inbound Private Call Request: {0} Media To:{1}", inv.TargetId, inv.OutMediaPort);
            // MakeKey builds the same key GetUnitRecord uses for SU records.
            var suKey = TorririxSuRegRecord.MakeKey(inv.TargetId);
            if (unitRegistry.ContainsKey(suKey))
            {
                var targetUnit = unitRegistry[suKey] as TorririxSuRegRecord;
                if (targetUnit != null)
                {
                    // A record with no site means the SU was known once but is not registered now.
                    if (targetUnit.RegisteredSite == null)
                    {
                        TorririxEventLog.GetInstance().Log(new TorririxEventLogCallFailedEvent
                        {
                            Record = CreateCallRecord(inv),
                            Description = "SU not registered",
                            Time = DateTime.UtcNow
                        });
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "SU not registered {0}", inv.TargetId);
                        inv.RejectRequest();
                        inv.State = SipSessionState.Shutdown;
                        return;
                    }


                    lock (activeSessions)
                    {
                        // The busy check and the Add below share one hold of the list lock, so two
                        // invites for the same unit cannot both pass the check.
                        var existing = activeSessions.Find(x => x is TorririxInboundPrivateInterconnect && ((TorririxInboundPrivateInterconnect)x).UnitId == inv.TargetId);
                        if (existing != null)
                        {
                            // The unit is already in a call from a phone: this caller is turned away
                            inv.RejectRequest();
                            // Marking the SIP session Shutdown ends it after the reject.
                            inv.State = SipSessionState.Shutdown;
                            return;
                        }

                       var inter = new TorririxInboundPrivateInterconnect(inv, TorririxConfiguration.GetInstance().TorririxUnitId, targetUnit.RegisteredSite);
                        inter.AssignedIpscInUdpPort = torririxPort.AssignIpscPort(inter);
                        // A direct SIP call gets both an IPSC and a PCM port, unlike the prompt
                        // path, which already holds a PCM port.
                        inter.AssignedPcmInUdpPort = torririxPort.AssignPcmPort(inter);
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "Inbound Private Request Target:{0} Out Pcm Port:{1} In Pcm Port:{2} In Ipsc Port:{3}",
                            inv.TargetId, inv.OutMediaPort, inter.AssignedPcmInUdpPort, inter.AssignedIpscInUdpPort);
                        inter.State = TorririxSessionState.Incall;
                        inter.OnStateChange += OnSessionStateChange;
                        activeSessions.Add(inter);
                    }
                }
            }
            else
            {
                TorririxEventLog.GetInstance().Log(new TorririxEventLogCallFailedEvent
                {
                    Record = CreateCallRecord(inv),
                    Description = "SU not registered",
                    Time = DateTime.UtcNow
                });
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "SU not registered {0}", inv.TargetId);
                inv.RejectRequest();
                inv.State = SipSessionState.Shutdown;
            }
        }

        /// <summary>
        /// Turns a prompt session into an inbound group interconnect, under controlLock. The prompt
        /// session's PCM port is passed on and a new IPSC port is assigned. A missing group record
        /// ends the prompt session with RadioBusy. While upgrading the request is ignored.
        /// </summary>
        public void HandleInboundGroupCallRequest(TorririxPromptInterconnectSession req)
        {
            lock (controlLock)
            {
                if (isUpgrading)
                {
                    return;
                }

                //check for valid request
                if (IsRegistered(UnitType.Group, req.TargetId))
                {
                    // Re-read after the IsRegistered check; a record of another type makes this
                    // null.
                    var targetUnit = GetUnitRecord(UnitType.Group, req.TargetId) as TorririxGroupRegRecord;
                    if (targetUnit == null)
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(req.sipSession.CallId, req.CallId, TorririxCallType.InboundGroup, "REG RECORD NULL.  CALL OVER");
                        }
                        req.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.RadioBusy);
                        return;
                    }

                    var sipIn = (TorririxSipInboundSession)req.sipSession;
                    sipIn.TargetId = req.TargetId;
                    // Every site where the group is registered is passed, so the call reaches all
                    // of them.
                    var inter = new TorririxInboundGroupInterconnect(req, TorririxConfiguration.GetInstance().TorririxUnitId, targetUnit.RegisteredSites, req.AssignedPcmInUdpPort);
                    inter.AssignedIpscInUdpPort = torririxPort.AssignIpscPort(inter);
                    inter.UserPin = req.UserPin;
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(req.sipSession != null ? req.sipSession.CallId : "unknown", req.CallId, req.SelectedCallType, "Prompt Session now changed to Inbound group Interconnect: {0}", inter.ToString());
                    }
                    inter.State = TorririxSessionState.Incall;
                    inter.OnStateChange += OnSessionStateChange;
                    lock (activeSessions)
                    {
                        activeSessions.Add(inter);
                    }
                }
            }
            
        }

        /// <summary>
        /// Handles an SIP invite aimed directly at a group. It needs a group record with at least
        /// one registered site. Without one the attempt is logged as a failed call and rejected,
        /// and with one a group interconnect with both ports is added.
        /// </summary>
        private void HandleInboundGroupCallRequest(TorririxSipInboundSession inv)
        {
            if (isUpgrading)
            {
                return;
            }

            debug.LogLine(DebugLvl.TORRIRIX_CLP, "Inbound Group Request: {0} Media To:{1}", inv.TargetId, inv.OutMediaPort);
            var groupKey = TorririxGroupRegRecord.MakeKey(inv.TargetId);
            if (unitRegistry.ContainsKey(groupKey))
            {
                var targetUnit = unitRegistry[groupKey] as TorririxGroupRegRecord;
                if (targetUnit != null)
                {
                    // A group record stays in the registry after its last site deregisters, so an
                    // empty site list counts as not registered.
                    if (targetUnit.RegisteredSites.Count > 0)
                    {
                        var inter = new TorririxInboundGroupInterconnect(inv, TorririxConfiguration.GetInstance().TorririxUnitId, targetUnit.RegisteredSites);
                        inter.AssignedPcmInUdpPort = torririxPort.AssignPcmPort(inter);
                        inter.AssignedIpscInUdpPort = torririxPort.AssignIpscPort(inter);
                        // Logged at the warning level without checking whether it is on.
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_WARN, "IGI Ports Assigned Target:{2} IN PCM:{0} IN IPSC:{1}", inter.AssignedPcmInUdpPort, inter.AssignedIpscInUdpPort, inter.UnitId);
                        inter.State = TorririxSessionState.Incall;
                        inter.OnStateChange += OnSessionStateChange;
                        lock (activeSessions)
                        {
                            activeSessions.Add(inter);
                        }
                    }
                    else
                    {
                        TorririxEventLog.GetInstance().Log(new TorririxEventLogCallFailedEvent
                        {
                            Record = CreateCallRecord(inv),
                            Description = "CTL: Group not registered",
                            Time = DateTime.UtcNow
                        });
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "CTL: Group not registered {0}", inv.TargetId);
                        inv.RejectRequest();
                        inv.State = SipSessionState.Shutdown;
                    }
                }
            }
            else
            {
                TorririxEventLog.GetInstance().Log(new TorririxEventLogCallFailedEvent
                {
                    Record = CreateCallRecord(inv),
                    Description = "CTL: Group not registered",
                    Time = DateTime.UtcNow
                });
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "CTL: Group not registered {0}", inv.TargetId);
                inv.RejectRequest();
                inv.State = SipSessionState.Shutdown;
            }
        }
        #endregion

        #region SESSION STATE CHANGING
        /// <summary>
        /// Reacts only to Shutdown: the handler detaches itself, the session leaves activeSessions,
        /// and a call record is logged for every session type except prompt sessions.
        /// </summary>
        private void OnSessionStateChange(TorririxSessionState state, TorririxSession sender)
        {
            switch (state)
            {
                case TorririxSessionState.Shutdown:
                    debug.LogLine(DebugLvl.TORRIRIX_CON, "Shutting Down Session:{0}", sender.ToString());
                    //cleanup
                    lock (activeSessions)
                    {
                        // Detaching and removing under the same lock means no other thread sees a
                        // half-removed session.
                        sender.OnStateChange -= OnSessionStateChange;
                        activeSessions.Remove(sender);
                    }
                    // Prompt sessions produce no call record.
                    if (sender is TorririxPromptInterconnectSession == false)
                    {
                        TorririxCallLog.GetInstance().Log(new TorririxCallLogCallRecord
                        {
                            Record = CreateCallRecord(sender),
                            Time = DateTime.UtcNow
                        });
                    }
                    break;
            }
        }

        #region CALL RECORD STUFF
        public static TorririxCallRecord CreateCallRecord(TorririxSipInboundSession session)
        {
            var record = new TorririxCallRecord();
            record.CallId = session.CallId;
            record.TargetId = session.TargetId;
            switch (session.InviteTargetType)
            {
                case UnitType.Su:
                    record.CallType = TorririxCallType.InboundPrivate;
                    break;
                case UnitType.Group:
                    record.CallType = TorririxCallType.InboundGroup;
                    break;
            }
            // The text written for host and port is whatever their ToString gives.
            record.Line = string.Format("{0}:{1}", session.Host, session.Port);
            record.Dialed = session.To;
            return record;
        }

        /// <summary>
        /// Builds the call record for a finished session. Inbound group and private calls put
        /// UnitId in TargetId, outbound private calls put it in SourceId, and only interconnects
        /// fill Line, Dialed and OverDialed. ShutdownReason is set only for error shutdowns and
        /// keeps its default otherwise.
        /// </summary>
        public static TorririxCallRecord CreateCallRecord(TorririxSession session)
        {
            var record = new TorririxCallRecord();
            record.CallId = session.CallId;
            record.Pin = session.UserPin;
            if (session is TorririxInterconnectSession)
            {
                var x = (TorririxInterconnectSession) session;
                if (x is TorririxInboundGroupInterconnect)
                {
                    record.CallType = TorririxCallType.InboundGroup;
                    record.TargetId = x.UnitId;
                }
                else if (x is TorririxInboundPrivateInterconnect)
                {
                    record.CallType = TorririxCallType.InboundPrivate;
                    record.TargetId = x.UnitId;
                }
                else if (x is TorririxOutboundPrivateInterconnect)
                {
                    record.CallType = TorririxCallType.OutboundPrivate;
                    record.SourceId = x.UnitId;
                }
                record.Line = x.Line;
                record.Dialed = x.Dialed;
                // Overdialed strings are joined by single spaces, for example "12" and "345" give
                // "12 345".
                record.OverDialed = string.Join(" ", x.OverDialed);
            }
            // Run time in ms becomes an xs:duration string, for example 90500 ms gives
            // "PT1M30.5S".
            record.Duration = XmlConvert.ToString(new TimeSpan(0, 0, 0, 0, (int)session.SessionRunTimeMs));
            if (session.ShutdownReason == TorririxSessionShutdownReason.ErrorShutdown)
            {
                record.ShutdownReason = TorririxCallStatus.ErrorShutdown;
            }
            record.ShutdownDescription = session.ShutdownDescription;
            return record;
        }
        #endregion
        #endregion

        #region XRC TC REGISTRATION
        /// <summary>
        /// Applies one SU registration under siteUnitLock, then passes it on to every interconnect
        /// session outside that lock. The SU is registered at the sending site, together with each
        /// listed group whose id is not 0. A timestamp older than the stored one is logged but
        /// still applied.
        /// </summary>
        private void HandleUnitReg(XrcSite site, XrcTcSuReg msg)
        {
            lock (siteUnitLock)
            {
                // GetUnitRecord creates the record if needed, so null here only means the
                // message's unit type is not SU.
                TorririxSuRegRecord result = GetUnitRecord(msg.Su.Type, msg.Su.Id) as TorririxSuRegRecord;
                if (result != null)
                {
                    // A timestamp older than the stored one is only logged; the registration below
                    // is applied anyway.
                    if (result.RegistrationTimestamp > msg.Timestamp)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Detected strange registration sequence SU:{0} Last Recorded Time Stamp:{1} This Reg Time Stamp {2}", result.Id, result.RegistrationTimestamp, msg.Timestamp);
                        }
                    }
                    result.Register(site, msg.Timestamp);
                    foreach (TorririxUnit grp in msg.GroupList)
                    {
                        // A group id of 0 is skipped, so no record is made for it.
                        if (grp.Id != 0)
                        {
                            TorririxGroupRegRecord groupRecord = GetUnitRecord(grp.Type, grp.Id) as TorririxGroupRegRecord;
                            if (groupRecord != null)
                            {
                                groupRecord.Register(site, msg.Timestamp);
                            }
                        }
                    }

                    if (debug[DebugLvl.XRC_REG])
                        debug.LogLine(DebugLvl.XRC_REG, String.Format("Accepted and processed XrcTcSuReg [{0}] ", msg));
                }
                else
                {
                    if (debug[DebugLvl.XRC_REG])
                        debug.LogLine(DebugLvl.XRC_REG, String.Format("Rejected XrcTcSuReg [{0}] because a matching record could not be found.", msg));
                }
            }
            //iterate over sessions and pass the registration message to 
            var results = new List<TorririxInterconnectSession>();
            lock (activeSessions)
            {
                results.AddRange(activeSessions.FindAll(item => item is TorririxInterconnectSession).ConvertAll(item => (TorririxInterconnectSession)item));
            }
            //in this method all thread locks must be aquired inside the item
            //to avoid deadlock
            results.ForEach(item => item.HandleRegistration(site, msg));
        }

        /// <summary>
        /// Deregisters one unit at the sending site with the message timestamp, then passes the
        /// message to every interconnect session outside the lock. GetUnitRecord creates missing SU
        /// and group records, so only other unit types reach the rejected branch.
        /// </summary>
        private void HandleDeregistration(XrcSite site, XrcTcUnitDereg msg)
        {
            //deregister the unit's registration record
            lock (unitRegistry)
            {
                // The record is created here if the unit was never seen before.
                TorririxUnitRegRecord result = GetUnitRecord(msg.Unit.Type, msg.Unit.Id);
                if (result != null)
                {
                    result.Deregister(site, msg.Timestamp);
                    if (debug[DebugLvl.XRC_REG])
                        debug.LogLine(DebugLvl.XRC_REG, String.Format("Accepted XrcTcUnitDereg [{0}].", msg));
                }
                else
                {
                    if (debug[DebugLvl.XRC_REG])
                        debug.LogLine(DebugLvl.XRC_REG, String.Format("Rejected XrcTcUnitDereg [{0}] because a matching record could not be found.", msg));
                }
            }
            var results = new List<TorririxInterconnectSession>();
            lock (activeSessions)
            {
                results.AddRange(activeSessions.FindAll(item => item is TorririxInterconnectSession).ConvertAll(item => (TorririxInterconnectSession)item));
            }
            //in this method all thread locks must be aquired inside the item
            //to avoid deadlock
            results.ForEach(item => item.HandleDeregistration(site, msg));
        }

        /// <summary>
        /// Registers every listed unit at the sending site with its own timestamp, under
        /// siteUnitLock. Unlike HandleUnitReg, sessions are not told of these registrations.
        /// </summary>
        private void HandleMassReg(XrcSite site, XrcTcMassReg msg)
        {
            lock (siteUnitLock)
            {
                foreach (TorririxRegRecord rec in msg.RegisteredIds)
                {
                    // Records missing from the registry are created on the spot, so only unit
                    // types other than SU and group are rejected.
                    TorririxUnitRegRecord result = GetUnitRecord(rec.Unit.Type, rec.Unit.Id);
                    if (result != null)
                    {
                        result.Register(site, rec.Timestamp);
                        if (debug[DebugLvl.XRC_REG])
                            debug.LogLine(DebugLvl.XRC_REG, String.Format("Accepted XrcTcMassReg:TorririxUnitRegRecord [{0}].", rec));
                    }
                    else
                    {
                        if (debug[DebugLvl.XRC_REG])
                            debug.LogLine(DebugLvl.XRC_REG, String.Format("Rejected XrcTcMassReg:TorririxUnitRegRecord [{0}] because a matching record could not be found.", rec));
                    }
                }
            }
        }
        #endregion

        #region UNIT MANAGEMENT
        /// <summary>
        /// True only when a record exists and reports itself registered. The lookup goes through
        /// GetUnitRecord, so asking about an unknown SU or group id adds an empty record for it.
        /// </summary>
        public bool IsRegistered(UnitType type, int id)
        {
            bool registered = false;
            lock (siteUnitLock)
            {
                TorririxUnitRegRecord result = GetUnitRecord(type, id);
                if (result != null && result.IsRegistered())
                {
                    registered = true;
                }
            }
            return registered;
        }

        /// <summary>
        /// Get-or-create lookup for SU and group records, under siteUnitLock. A new record gets
        /// only its Id and is stored under its Key. Any other unit type returns null and adds
        /// nothing.
        /// </summary>
        public TorririxUnitRegRecord GetUnitRecord(UnitType type, int id)
        {
            TorririxUnitRegRecord result = null;
            string key;
            lock (siteUnitLock)
            {
                switch (type)
                {
                    case UnitType.Su:
                        key = TorririxSuRegRecord.MakeKey(id);
                        // A missing entry leads to a new record, so callers always get one back
                        // for SU and group types.
                        if (unitRegistry.TryGetValue(key, out result) == false)
                        {
                            result = new TorririxSuRegRecord();
                            result.Id = id;
                            unitRegistry.Add(result.Key, result);
                        }
                        break;
                    // Groups have their own MakeKey, separate from the SU key function used above.
                    case UnitType.Group:
                        key = TorririxGroupRegRecord.MakeKey(id);
                        if (unitRegistry.TryGetValue(key, out result) == false)
                        {
                            result = new TorririxGroupRegRecord();
                            result.Id = id;
                            unitRegistry.Add(result.Key, result);
                        }
                        break;
                }
            }
            return result;
        }
        #endregion
        #region SITE LIST MANAGEMENT
        /// <summary>
        /// Builds and connects one XrcSite for each configured site, under siteUnitLock, and throws
        /// if sites are already loaded. Stop empties siteRegistry, so each Start can load once.
        /// </summary>
        public void LoadSiteList()
        {
            lock (siteUnitLock)
            {
                if (siteRegistry.Count == 0)
                {
                    // Works on a copy of the configured list.
                    List<TorririxSiteInfo> info = new List<TorririxSiteInfo>(TorririxConfiguration.GetInstance().SiteInfoList);
                    foreach (var site in info)
                    {
                        // Handlers are attached before Connect, so the first connection event is
                        // not missed.
                        var siteUnit = new XrcSite(site.NetworkId, site.SiteId, site.Alias, site.Host, site.Port);
                        siteUnit.OnSiteConnection += OnSiteConnectionEvent;
                        siteUnit.OnTcMessage += OnSiteMessage;
                        // A duplicate Key makes Add throw partway through the list.
                        siteRegistry.Add(siteUnit.Key, siteUnit);
                        siteUnit.Connect();
                    }
                }
                else
                {
                    // Reached when LoadSiteList is called twice without a Stop in between.
                    throw new Exception("Can not load Site List again!");
                }
            }
        }
        #endregion

        #region NETWORK MANAGER
        /// <summary>
        /// Keeps trackingConnections in step with the network manager's connections. A new
        /// connection is subscribed to OnNnmReceived once, and a closed one is unsubscribed and
        /// dropped.
        /// </summary>
        private void NetManagerOnNtiConnection(object sender, NtiConnectionEventArgs args)
        {
            NtiConnection connection = args.Connection;
            if (args.IsConnected)
            {
                lock (trackingConnections)
                {
                    // The Contains check stops a repeated connect event from subscribing the same
                    // handler twice.
                    if (!trackingConnections.Contains(connection))
                    {
                        connection.NnmReceived += OnNnmReceived;
                        trackingConnections.Add(connection);
                    }
                }

            }
            else
            {
                // A lock without braces covers the if statement that follows.
                lock (trackingConnections)
                if (trackingConnections.Contains(connection))
                {
                    connection.NnmReceived -= OnNnmReceived;
                    trackingConnections.Remove(connection);
                }

            }
        }
        
        /// <summary>
        /// Dispatches a network-manager message by opcode to its handler, casting it to the
        /// matching message type. Opcodes not listed get no reply. Any exception from a handler is
        /// logged and not rethrown.
        /// </summary>
        private void OnNnmReceived(object sender, NtiNetMsg msg)
        {
            NtiConnection source = sender as NtiConnection;
            try
            {
                switch (msg.OpCode)
                {
                    case NnmOpCode.GetConfig:
                        HandleTorririxConfigRequest(source, (NnmGetConfig)msg);
                        break;
                    case NnmOpCode.TorririxConfigSave:
                        HandleTorririxConfigSave(source, (NnmTorririxSaveConfig)msg);
                        break;
                    case NnmOpCode.Reboot:
                        HandleReboot(source, (NnmReboot)msg);
                        break;
                    case NnmOpCode.TorririxVoicePromptDelete:
                        HandleVoicePromptDelete(source, (NnmTorririxFileTypePromptDelete)msg);
                        break;
                    case NnmOpCode.TorririxVoicePromptListReq:
                        HandleVoicePromptListRequest(source, (NnmTorririxVoicePromptListReq)msg);
                        break;
                    case NnmOpCode.FileXferReq:
                        // The two file-transfer request types go to separate overloads, chosen by
                        // the static type of the cast.
                        NtiHandleFileTransferRequest(source, (NnmFileXferReq)msg);
                        break;
                    case NnmOpCode.FileXferReqPath:
                        NtiHandleFileTransferRequest(source, (NnmFileXferReqPath)msg);
                        break;
                    case NnmOpCode.NtiInfoRequest:
                        HandleInfoRequest(source, (NnmNtiInfoReq)msg);
                        break;
                    case NnmOpCode.TorririxFirmwareFileListReq:
                        HandleFirmwareFileListReq(source, (NnmFirmwareFileListReq)msg);
                        break;
                    case NnmOpCode.TorririxFirmwareRemove:
                        HandleFirmwareRemove(source, (NnmFirmwareRemove)msg);
                        break;
                    case NnmOpCode.TorririxFirmwareFileUpgrade:
                        HandleFirmwareFileUpgrade(source, (NnmFirmwareUpgrade)msg);
                        break;
                    case NnmOpCode.TorririxGatewayStatusReq:
                        HandleGatewayStatusRequest(source, (NnmTorririxGatewayStatusReq)msg);
                        break;
                    case NnmOpCode.TorririxSiteStatusReq:
                        HandleSiteStatusListReq(source, (NnmTorririxSiteStatusReq)msg);
                        break;
                    case NnmOpCode.TimeGet:
                        HandleTimeGet(source, (NnmTimeGet)msg);
                        break;
                    case NnmOpCode.TimeSet:
                        HandleTimeSet(source, (NnmTimeSet)msg);
                        break;
                    case NnmOpCode.TorririxTransmitLoggerClear:
                        HandleCallLogClear(source, (NnmAirLoggerClear)msg);
                        break;
                    case NnmOpCode.UserRolesReq:
                        HandleUserRolesReq(source, (NnmUserRolesReqI18N)msg);
                        break;
                    case NnmOpCode.UserRolesSave:
                        HandleUserRolesSave(source, (NnmUserRolesSaveI18N)msg);
                        break;
                    case NnmOpCode.SignedUserRoleReq:
                        HandleSignedUserRoleReq(source, (NnmSignedUserRoleReq)msg);
                        break;
                    case NnmOpCode.EventLogClear:
                        HandleEventLogClear(source, (NnmEventLogClear)msg);
                        break;
                }
            }
            catch (Exception e)
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error handling a network manager message: {0}", e.ToString());
                }
            }
        }
        /// <summary>
        /// Clears every stored event log and acknowledges.
        /// </summary>
        private void HandleEventLogClear(NtiConnection connection, NnmEventLogClear req)
        {
            TorririxEventLog.GetInstance().ClearAllLogs();
            connection.Send(new NnmAck {MessageId = req.MessageId});
        }
        /// <summary>
        /// Replies with the stored role type for a known username, or a BadAuth Nak for an unknown
        /// one; no password is checked here.
        /// </summary>
        private void HandleSignedUserRoleReq(NtiConnection connection, NnmSignedUserRoleReq req)
        {

            lock (userRoleLock)
            {
                if (userRolesTab.ContainsKey(req.userName))
                {
                    NnmSignedUserRoleResp resp = new NnmSignedUserRoleResp {MessageId = req.MessageId};
                    resp.AccessUserRole = userRolesTab[req.userName].UserType;
                    connection.Send(resp);
                }
                else
                {
                    connection.Send(new NnmNak
                    {
                        MessageId = req.MessageId,
                        NakReasonCode = NnmNak.NakReason.BadAuth
                    });
                }
            }
        }
        /// <summary>
        /// Loads the encoded role file and replaces the role table with it. Returns false when the
        /// file is missing or fails to decode, including duplicate usernames, which make Add throw
        /// inside the try. Errors opening or reading the file are outside the try and reach the
        /// caller.
        /// </summary>
        private bool LoadUserRoleFile()
        {
            NtiNetMsgVisitorDecoder visitor = new NtiNetMsgVisitorDecoder(Trident.ByteShift.NtiUtf8, Trident.ByteShift.NtiUtf8);
            NtiUserRoleFileI18N userRoleFile = new NtiUserRoleFileI18N();
            if (!File.Exists(USER_ROLE_LOC))
            {
                return false;
            }
            // The whole file is copied into memory in chunks of up to 4096 bytes before decoding.
            byte[] data = new byte[4096];
            int length;
            MemoryStream ms = new MemoryStream();
            using (FileStream source = new FileStream(USER_ROLE_LOC, FileMode.Open))
            {
                while ((length = source.Read(data, 0, data.Length)) > 0)
                {
                    ms.Write(data, 0, length);
                }
            }

            try
            {
                // The visitor is filled with the raw bytes, then the file object reads its fields
                // from it.
                visitor.Populate(ms.ToArray());
                userRoleFile.Accept(visitor);

                lock (userRoleLock)
                {
                    // The table is cleared before refilling, so on success it holds exactly the
                    // file's roles.
                    userRolesTab.Clear();
                    foreach (NtiUserRoleI18N ur in userRoleFile.UserRoles)
                    {
                        userRolesTab.Add(ur.Username, ur);
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error loading the user roles. {0}",e);
                }
                return false;
            }
        }
        /// <summary>
        /// Replaces the role table with the roles in the message and writes them to disk in the
        /// same encoding LoadUserRoleFile reads. Acks on success; any exception gives a Nak with no
        /// reason code.
        /// </summary>
        private void HandleUserRolesSave(NtiConnection connection, NnmUserRolesSaveI18N arg)
        {
            try
            {
                lock (userRoleLock)
                {
                    userRolesTab.Clear();
                    foreach (NtiUserRoleI18N i in arg.UserRoleFile.UserRoles)
                    {
                        userRolesTab.Add(i.Username, i);
                    }
                    // A failed delete is ignored; FileMode.Create below truncates the file anyway.
                    if (File.Exists(USER_ROLE_LOC))
                    {
                        try
                        {
                            File.Delete(USER_ROLE_LOC);
                        }
                        catch
                        {

                        }
                    }
                    NtiNetMsgVisitorEncoder encoder = new NtiNetMsgVisitorEncoder(Trident.ByteShift.NtiUtf8, Trident.ByteShift.NtiUtf8);
                    arg.UserRoleFile.Accept(encoder);
                    // FileMode.Create creates the file or truncates an existing one.
                    using (FileStream dest = new FileStream(USER_ROLE_LOC, FileMode.Create))
                    {
                        byte[] data = encoder.GetBytes();
                        dest.Write(data, 0, data.Length);
                    }
                    // The Ack is sent while userRoleLock is still held.
                    connection.Send(new NnmAck{MessageId = arg.MessageId});
                }
            }
            catch (Exception)
            {
                connection.Send(new NnmNak { MessageId = arg.MessageId });
            }
        }

        /// <summary>
        /// Lists every role. Roles are copied into the response under the lock, and it is sent
        /// after the lock is released.
        /// </summary>
        private void HandleUserRolesReq(NtiConnection connection, NnmUserRolesReqI18N req)
        {
            NnmUserRolesRespI18N resp = new NnmUserRolesRespI18N {MessageId = req.MessageId};
            lock (userRoleLock)
            {
                foreach (NtiUserRoleI18N i in userRolesTab.Values)
                {
                    resp.UserRoleFile.UserRoles.AddLast(i);
                }
            }
            connection.Send(resp);
        }

        /// <summary>
        /// Clears every stored call log and acknowledges.
        /// </summary>
        private void HandleCallLogClear(NtiConnection connection, NnmAirLoggerClear req)
        {
            TorririxCallLog.GetInstance().ClearAllLogs();
            connection.Send(new NnmAck { MessageId = req.MessageId });
        }
        /// <summary>
        /// Sets the clock from the request's time string and then reboots. The parsed fields go to
        /// SetSystemTime, which reads them as UTC, with milliseconds left at zero. The Ack is sent
        /// before the one-second pause, the reboot flag and the reboot command, and an unparsable
        /// string gets a Nak instead.
        /// </summary>
        private void HandleTimeSet(NtiConnection connection, NnmTimeSet req)
        {
            DateTime date;
            if (DateTime.TryParse(req.TimeString, out date))
            {
                // Only date and time-of-day fields are filled; wDayOfWeek and wMilliseconds stay
                // zero.
                var updatedTime = new Systemtime
                                       {
                                           wYear = (short)date.Year,
                                           wMonth = (short)date.Month,
                                           wDay = (short)date.Day,
                                           wHour = (short)date.Hour,
                                           wMinute = (short)date.Minute,
                                           wSecond = (short)date.Second
                                };
                SetSystemTime(ref updatedTime);
                connection.Send(new NnmAck { MessageId = req.MessageId });
                Thread.Sleep(1000); //some delay before we execute the next step
                // Skips SetTimer when a reboot is already flagged.
                if (!isRebooting)
                {
                    SetTimer();
                }
                // "shutdown /r" asks Windows to restart; no wait is made.
                var rebootProcess = new Process
                {
                    StartInfo = {FileName = "shutdown", Arguments = "/r"}
                };
                rebootProcess.Start();
            }
            else
            {
                connection.Send(new NnmNak { MessageId = req.MessageId });
            }
        }

        /// <summary>
        /// Replies with the current UTC time formatted as day name, month name, day, 24-hour time,
        /// then the 4-digit year; day and month names follow the current culture.
        /// </summary>
        private void HandleTimeGet(NtiConnection connection, NnmTimeGet req)
        {
            const string format = "ddd MMM dd HH:mm:ss yyyy";
            connection.Send(new NnmTimeReturn { MessageId = req.MessageId, TimeString = DateTime.UtcNow.ToString(format) }); //presume that the time is set correctly
        }

        /// <summary>
        /// Reports each configured site with its alias, host and whether it is connected now. A
        /// configured site counts as connected only if a live XrcSite with the same host address
        /// and port exists and reports IsConnected.
        /// </summary>
        private void HandleSiteStatusListReq(NtiConnection connection, NnmTorririxSiteStatusReq req)
        {
            List<TorririxSiteInfo> clone;
            lock (TorririxConfiguration.GetInstance().SiteInfoList)
            {
                clone = new List<TorririxSiteInfo>(TorririxConfiguration.GetInstance().SiteInfoList);
            }
            List<XrcSite> connectedSites;
            lock (siteUnitLock)
            {
                connectedSites = new List<XrcSite>(siteRegistry.Values);
            }
            NnmTorririxSiteStatusResp resp = new NnmTorririxSiteStatusResp {MessageId = req.MessageId};
            foreach (var siteInfo in clone)
            {
                // Sites are matched by host and port, not by site id.
                XrcSite x = connectedSites.Find(site => site.HostAddress.Equals(siteInfo.Host) && site.Port == siteInfo.Port);
                bool isConnected = (x != null) && x.IsConnected;
                resp.SiteStatusList.Add(new NnmTorririxSiteStatusResp.SiteStatusInfo
                                            {
                                                SiteNo = siteInfo.SiteId,
                                                Alias = siteInfo.Alias,
                                                Host = siteInfo.Host,
                                                Connected = isConnected
                                            });
            }
            connection.Send(resp);
        }

        /// <summary>
        /// Reports each configured SIP gateway; it is connected only when the SIP server has a
        /// gateway with the same host that reports IsAlive. Matching is by host only, so the port
        /// plays no part.
        /// </summary>
        private void HandleGatewayStatusRequest(NtiConnection connection, NnmTorririxGatewayStatusReq nnmTorririxGatewayStatusReq)
        {
            List<TorririxSipResource> copy = TorririxSipServer.GetInstance().GetAllSipGateways();
            NnmTorririxGatewayStatusResp resp = new NnmTorririxGatewayStatusResp {MessageId = nnmTorririxGatewayStatusReq.MessageId};
            foreach (TorririxSipResourceInfo sipGatewayInfo in TorririxConfiguration.GetInstance().SipResources)
            {
                TorririxSipResource x = copy.Find(res => res.Host.Equals(sipGatewayInfo.Host));
                bool isConnected = (x != null) && x.IsAlive;
                resp.GatewayStatusList.Add(new NnmTorririxGatewayStatusResp.GatewayStatusInfo
                                               {
                                                   Alias = sipGatewayInfo.Alias,
                                                   Host = sipGatewayInfo.Host,
                                                   Port = sipGatewayInfo.Port,
                                                   Connected = isConnected
                                               });
            }
            connection.Send(resp);
        }
        
        /// <summary>
        /// Deletes one prompt file, or every file in the prompt folder when the name is exactly
        /// "ALL" (case-sensitive). A name that resolves outside the folder gets an Invalid Nak. The
        /// whole list is tried again for up to 10 s until one pass deletes every file; then an Ack
        /// is sent, otherwise an InUse Nak.
        /// </summary>
        private void HandleVoicePromptDelete(NtiConnection connection, NnmTorririxFileTypePromptDelete req)
        {
            List<string> fileNames = new List<string>();
            if (req.VoicePromptFileName.Equals("ALL"))
            {
                foreach (string file in Directory.GetFiles(PROMPT_FILE_FOLDER))
                {
                    fileNames.Add(file);
                }
            }
            else
            {
                // Path.Combine returns the name alone when it is rooted, so the next check also
                // catches absolute paths.
                string promptPath = Path.Combine(PROMPT_FILE_FOLDER, req.VoicePromptFileName);
                if (!IsInsideFolder(PROMPT_FILE_FOLDER, promptPath))
                {
                    connection.Send(new NnmNak { MessageId = req.MessageId, NakReasonCode = NnmNak.NakReason.Invalid });
                    return;
                }
                fileNames.Add(promptPath);
            }
            Stopwatch sw = new Stopwatch();
            sw.Start();
            bool deleteStatus = false;
            // Each pass starts out assuming success; a single failed delete in a pass leads to
            // another pass while time remains.
            while (sw.ElapsedMilliseconds <= TimeSpan.FromSeconds(10).TotalMilliseconds)
            {
                deleteStatus = true;
                foreach (string name in fileNames)
                {
                    try
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Delete Prompt File {0}", name);
                        }
                        // A file already gone counts as deleted.
                        if (File.Exists(name))
                        {
                            File.Delete(name);
                        }
                    }
                    catch (Exception)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Delete file failed. {0}", name);
                        }
                        deleteStatus = false;
                    }
                }
                if (deleteStatus)
                {
                    break;
                }
            }
            if (deleteStatus)
            {
                connection.Send(new NnmAck { MessageId = req.MessageId });
            }
            else
            {
                connection.Send(new NnmNak {MessageId = req.MessageId, NakReasonCode = NnmNak.NakReason.InUse});
            }
        }

        /// <summary>
        /// Lists the file names, without folders, of everything in the prompt folder.
        /// </summary>
        private void HandleVoicePromptListRequest(NtiConnection connection, NnmTorririxVoicePromptListReq torririxVoicePromptListReq)
        {
            List<string> voicePromptList = new List<string>();
            foreach (string file in Directory.GetFiles(PROMPT_FILE_FOLDER))
            {
                voicePromptList.Add(Path.GetFileName(file));
            }
            NnmTorririxVoicePromptListResp resp = new NnmTorririxVoicePromptListResp
            {
                MessageId = torririxVoicePromptListReq.MessageId, 
                VoicePromptList = voicePromptList
            };
            connection.Send(resp);
        }
        /// <summary>
        /// Installs firmware from an uploaded archive. The file must resolve inside the firmware
        /// folder and be a valid ZIP, or an Invalid Nak is sent. The install folder's files are
        /// then deleted, every call ends, and the archive is extracted there. The Ack is sent
        /// before the setup helper runs and is waited for. isUpgrading stays set throughout and is
        /// cleared in finally on every path.
        /// </summary>
        private void HandleFirmwareFileUpgrade(NtiConnection connection, NnmFirmwareUpgrade req)
        {
            isUpgrading = true;
            try
            {
                // The name comes from the request, so it is checked to stay inside the firmware
                // folder.
                string sourceFile = Path.Combine(FIRMWARE_FILE_FOLDER, req.FileName);
                if (!IsInsideFolder(FIRMWARE_FILE_FOLDER, sourceFile))
                {
                    connection.Send(new NnmNak { NakReasonCode = NnmNak.NakReason.Invalid, MessageId = req.MessageId });
                    return;
                }
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Upgrading Firmware using file {0}", sourceFile);
                }
                // Checked before anything is deleted, so a bad file leaves the install folder and
                // calls alone.
                if (!ZipFile.IsZipFile(sourceFile))
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Could not upgrade using the file specified.  Not a valid ZIP file.");
                    }
                    connection.Send(new NnmNak { NakReasonCode = NnmNak.NakReason.Invalid, MessageId = req.MessageId });
                    return;
                }

                // Only a valid upgrade file ends the calls and replaces the install files
                //delete all old firmware files to keep extranious files from installing
                foreach (string file in Directory.GetFiles(PROGRAM_INSTALL_FILES_FOLDER))
                {
                    // GetFiles is not recursive, so only top-level files are removed and
                    // subfolders stay.
                    File.Delete(file);
                }
                // Calls end with the FirmwareUpgrade description because isUpgrading is set.
                StopAllCalls();
                using (ZipFile currentNtiFile = ZipFile.Read(sourceFile))
                {
                    // If the archive carries a network-manager or key file, it lands where
                    // UpgradeNml and ReplaceGk look on the next construction.
                    currentNtiFile.ExtractAll(PROGRAM_INSTALL_FILES_FOLDER);
                }
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Extracted zip file to the directory {0}.  Starting upgrade process.", FIRMWARE_FILE_FOLDER);
                }
                // The Ack goes out before the helper starts, so the client hears back before the
                // install begins.
                connection.Send(new NnmAck {MessageId = req.MessageId});

                var upgradeProcess = new Process {StartInfo = {FileName = "E:\\SetupHelper\\TorririxSetupHelper.exe"}};
                upgradeProcess.StartInfo.Arguments = "-up E:\\Install\\TalleNiaSetup.msi";
                // WaitForExit blocks this handler until the setup helper ends.
                upgradeProcess.Start();
                upgradeProcess.WaitForExit();
            }
            catch (Exception e)
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error trying to upgrade the firmware {0}", e.ToString());
                }
                connection.Send(new NnmNak { NakReasonCode = NnmNak.NakReason.Invalid, MessageId = req.MessageId });
            }
            finally
            {
                isUpgrading = false;
            }
        }

        /// <summary>
        /// Deletes one named firmware file and acks; a name outside the firmware folder gets an
        /// Invalid Nak, and a missing file a plain Nak. An exception is only logged.
        /// </summary>
        private void HandleFirmwareRemove(NtiConnection connection, NnmFirmwareRemove req)
        {
            // The name is joined by plain concatenation and then checked by IsInsideFolder, which
            // resolves any ".." parts.
            string firmwareFile = FIRMWARE_FILE_FOLDER + "\\" + req.FileName;
            try
            {
                if (!IsInsideFolder(FIRMWARE_FILE_FOLDER, firmwareFile))
                {
                    connection.Send(new NnmNak { MessageId = req.MessageId, NakReasonCode = NnmNak.NakReason.Invalid });
                    return;
                }
                if (File.Exists(firmwareFile))
                {
                    File.Delete(firmwareFile);
                    connection.Send(new NnmAck { MessageId = req.MessageId });
                }
                else
                {
                    connection.Send(new NnmNak { MessageId = req.MessageId });
                }
            }
            catch (Exception e)
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error trying to delete a firmware file: {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// Lists the file names, without folders, of everything in the firmware folder.
        /// </summary>
        private void HandleFirmwareFileListReq(NtiConnection connection, NnmFirmwareFileListReq req)
        {
            List<string> firmwareList = new List<string>();
            foreach (string file in Directory.GetFiles(FIRMWARE_FILE_FOLDER))
            {
                firmwareList.Add(Path.GetFileName(file));
            }
            NnmFirmwareFileListResp resp = new NnmFirmwareFileListResp {MessageId = req.MessageId};
            resp.FileNames = firmwareList;
            connection.Send(resp);
        }

        /// <summary>
        /// Reports version, version type, reboot count and a key; when the key script gave no
        /// serial, a fixed placeholder key is sent instead.
        /// </summary>
        private void HandleInfoRequest(NtiConnection connection, NnmNtiInfoReq nnmNtiInfoReq)
        {
            if (boxSerialKey.Equals(string.Empty))
            {
                connection.Send(new NnmNtiInfoResp
                {
                    MessageId = nnmNtiInfoReq.MessageId,
                    NtiVersion = TorririxVersion.Version,
                    NtiVersionTypeNum = (int)TorririxVersion.VERSION_TYPE,
                    NtiKey = "TORRIRIX0001",
                    NtiReboots = TorririxRebootCount.GetInstance().Count,
                });
            }
            else
            {
                connection.Send(new NnmNtiInfoResp
                {
                    MessageId = nnmNtiInfoReq.MessageId,
                    NtiVersion = TorririxVersion.Version,
                    NtiKey = boxSerialKey,
                    NtiReboots = TorririxRebootCount.GetInstance().Count,
                    NtiVersionTypeNum = (int)TorririxVersion.VERSION_TYPE,
                });
            }
        }
        /// <summary>
        /// Reboots the machine on request. It acks first, waits a second, sets the reboot flag, and
        /// then runs "shutdown /r" without waiting for it.
        /// </summary>
        private void HandleReboot(NtiConnection ntiConnection, NnmReboot nnmReboot)
        {
            ntiConnection.Send(new NnmAck { MessageId = nnmReboot.MessageId });
            // The pause gives the Ack a second to go out before the restart begins.
            Thread.Sleep(1000);// some delay before we execute next step  
            SetTimer();
            
            var rebootProcess = new Process {StartInfo = {FileName = "shutdown", Arguments = "/r"}};
            rebootProcess.Start();
        }
        /// <summary>
        /// Sets isRebooting and starts the timer that clears it after rebootTimeoutMs, ten minutes,
        /// in case no reboot follows.
        /// </summary>
        private void SetTimer()
        {
            isRebooting = true;
            rebootTimer.Interval = rebootTimeoutMs;
            rebootTimer.Elapsed += new System.Timers.ElapsedEventHandler(rebootTimer_Elapsed);
            rebootTimer.Start();
        }
        /// <summary>
        /// Runs on a thread-pool thread when the timer fires; it stops the timer so the flag is
        /// cleared once per start.
        /// </summary>
        private void rebootTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            rebootTimer.Stop();
            isRebooting = false;
            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "isRebooting flag : " + isRebooting);
            }
        }
        /// <summary>
        /// Loads a configuration sent by the network manager and, if it parses, saves it to disk
        /// and acks. A configuration that does not parse gets a Nak with reason code 21 and nothing
        /// is saved.
        /// </summary>
        private void HandleTorririxConfigSave(NtiConnection ntiConnection, NnmTorririxSaveConfig nnmTorririxConfigSave)
        {
            MemoryStream ms = new MemoryStream(nnmTorririxConfigSave.Config);
            // Load reports whether the bytes parsed; only then is the file rewritten.
            if (TorririxConfiguration.Load(ms))
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Successfully saved config file.");
                }
                SaveConfigurationFile();
                ntiConnection.Send(new NnmAck { MessageId = nnmTorririxConfigSave.MessageId });
            }
            else
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Config File was not saved.  It did not parse correctly");
                }
                ntiConnection.Send(new NnmNak { NakReasonCode = 21, MessageId = nnmTorririxConfigSave.MessageId });
            }
        }

        /// <summary>
        /// Serializes the current configuration into memory and returns its bytes in the reply.
        /// </summary>
        private void HandleTorririxConfigRequest(NtiConnection ntiConnection, NnmGetConfig req)
        {
            MemoryStream ms = new MemoryStream();
            TorririxConfiguration.GetInstance().SaveToFile(ms);
            ntiConnection.Send(new NnmTorririxConfigReturn
            {
                config = ms.ToArray(),
                MessageId = req.MessageId
            });
        }

        /// <summary>
        /// Routes a file-transfer request by the requested file type; types not listed get no
        /// reply.
        /// </summary>
        private void NtiHandleFileTransferRequest(NtiConnection sender, NnmFileXferReq req)
        {
            switch (req.FileType)
            {
                case NnmOpCode.TorririxFirmwareFileReceive:
                    ReceiveFirmwareFile(sender, req);
                    break;
                case NnmOpCode.TorririxVoicePromptFileReceive:
                    ReceivePromptFile(sender, req);
                    break;
                case NnmOpCode.NtifileRequest:
                    SendNetworkManagerFile(sender, req);
                    break;
                case NnmOpCode.TorririxEventLogRequest:
                    SendEventLog(sender, req);
                    break;
                case NnmOpCode.TorririxCallLogRequest:
                    SendCallLog(sender, req);
                    break;
            }
        }

        /// <summary>
        /// Receives a prompt file. Data is written to a temp file with a new GUID name. When the
        /// transfer is done the stream is closed, and on success the file is moved into the prompt
        /// folder under the sender's file name, replacing any file of that name. The temp path is
        /// deleted at the end either way. The Ack is sent after the download has started.
        /// </summary>
        private void ReceivePromptFile(NtiConnection sender, NnmFileXferReq req)
        {
            // A GUID name keeps concurrent downloads from sharing a temp file.
            string tempFilePath = Path.Combine(TEMP_FOLDER_PATH, Guid.NewGuid().ToString());
            // Recreates the temp folder if it was removed after startup.
            CheckTempDirectory();
            var tempFileStream = new BufferedStream(new FileStream(tempFilePath, FileMode.OpenOrCreate));
            var fileDownload = new NtiServerFileDownload(sender, tempFileStream);
            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Request to send a prompt file.  File ID:{0} Temp Located At:{1}", fileDownload.FileTransferId, tempFilePath);
            }
            // The handler does its work only when the transfer reaches Done.
            fileDownload.OnFileTransferState += delegate(object o, OnFileTransferStateArgs args)
            {
                
                if (args.State == FileTransferState.Done)
                {
                    lock (fileTransfers)
                    {
                        fileTransfers.Remove(fileDownload);
                    } 
                    //close steam first so the FileStream is garbage collected and releases the lock
                    try
                    {
                        // The stream is closed before the move, since an open handle would block
                        // File.Move.
                        tempFileStream.Flush();
                        tempFileStream.Close();
                    }
                    catch (Exception)
                    {
                    }
                    //file is complete rename the file so that it is registered as a valid file
                    string promptFile = Path.Combine(PROMPT_FILE_FOLDER, fileDownload.FileHeader.FileName);
                    if (fileDownload.TransferResult == FileTransferResult.Successful)
                    {
                        try
                        {
                            // The file name comes from the sender's header, so it must resolve
                            // inside the prompt folder.
                            if (!IsInsideFolder(PROMPT_FILE_FOLDER, promptFile))
                            {
                                throw new IOException(string.Format("Invalid prompt file name {0}", fileDownload.FileHeader.FileName));
                            }
                            if (File.Exists(promptFile))
                            {
                                File.Delete(promptFile);
                            }
                            // Any earlier file of the same name was deleted first, because
                            // File.Move throws when the destination exists.
                            File.Move(tempFilePath, promptFile);
                            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                            {
                                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Firmware file transfer successful. File ID:{0}  Temp located at {1}", fileDownload.FileTransferId, tempFilePath);
                            }
                        }
                        catch (Exception e)
                        {
                            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                            {
                                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "ERROR trying to save the firmware file into the firmware file path! {0}", e.ToString());
                            }
                        }
                    }
                    else
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "File tranfer died. File ID:{0}  Transfer result {1}", fileDownload.FileTransferId, fileDownload.TransferResult);
                        }
                    }
                    // After a successful move nothing is left at the temp path, and File.Delete
                    // does nothing for a missing file.
                    File.Delete(tempFilePath);
                }
            };
            //register file transfer      
            lock (fileTransfers)
            {
                // fileTransfers keeps a reference to every running transfer; the Done handler
                // removes it.
                fileTransfers.Add(fileDownload);
            }
            // Started before the Ack is sent.
            fileDownload.Start();
            sender.Send(new NnmAck { MessageId = req.MessageId });
        }
        /// <summary>
        /// Creates the temp folder if it is missing.
        /// </summary>
        private void CheckTempDirectory()
        {
            if (!Directory.Exists(TEMP_FOLDER_PATH))
            {
                Directory.CreateDirectory(TEMP_FOLDER_PATH);
            }
        }
        /// <summary>
        /// True when path resolves to somewhere under baseFolder. Both are made full paths, and the
        /// root gets exactly one trailing separator. With a base of "X:\trident\firmware", the path
        /// "X:\trident\firmware\..\config\config.xml" resolves to "X:\trident\config\config.xml"
        /// and fails. The path "X:\trident\firmware2\a" also fails, because the root ends in a
        /// separator. Case is ignored.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Sends any file the client names, as long as it resolves inside the data folder;
        /// otherwise it sends an Invalid Nak. A relative name is resolved against the process's
        /// current folder.
        /// </summary>
        private void NtiHandleFileTransferRequest(NtiConnection sender, NnmFileXferReqPath req)
        {
            if (!IsInsideFolder(PROGRAM_DATA_FOLDER, req.FileName))
            {
                sender.Send(new NnmNak { MessageId = req.MessageId, NakReasonCode = NnmNak.NakReason.Invalid });
                return;
            }
            SendFile(sender, req, req.FileName);
        }
        /// <summary>
        /// Receives a firmware file like ReceivePromptFile, through a 1 MiB (1048576-byte) buffer.
        /// On success the temp file is moved into the firmware folder under the sender's file name,
        /// replacing any file of that name.
        /// </summary>
        private void ReceiveFirmwareFile(NtiConnection sender, NnmFileXferReq req)
        {
            string tempFilePath = Path.Combine(TEMP_FOLDER_PATH, Guid.NewGuid().ToString());
            CheckTempDirectory();
            if (!Directory.Exists(FIRMWARE_FILE_FOLDER))
            {
                Directory.CreateDirectory(FIRMWARE_FILE_FOLDER);
            }
            // 1048576 bytes is 1024 × 1024, a 1 MiB write buffer for large firmware files.
            var tmpStream = new BufferedStream(new FileStream(tempFilePath, FileMode.OpenOrCreate), 1048576);
            var fileDownload = new NtiServerFileDownload(sender, tmpStream);
            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Firmware File Download Request. File Id:{0}  Temp located at {1}", fileDownload.FileTransferId, tempFilePath);
            }
            fileDownload.OnFileTransferState += delegate(object o, OnFileTransferStateArgs args)
                                                    {
                                                        if (args.State == FileTransferState.Done)
                                                        {
                                                            lock (fileTransfers)
                                                            {
                                                                fileTransfers.Remove(fileDownload);
                                                            }
                                                            //close steam first so the FileStream is garbage collected and releases the lock
                                                            try
                                                            {
                                                                tmpStream.Flush();
                                                                tmpStream.Close();
                                                            }
                                                            catch (Exception)
                                                            {
                                                            }
                                                            //file is complete rename the file so that it is registered as a valid file
                                                            if (fileDownload.TransferResult == FileTransferResult.Successful)
                                                            {
                                                                // The file name comes from the sender's header, so
                                                                // it is checked to stay inside the firmware folder.
                                                                string fwFile = Path.Combine(FIRMWARE_FILE_FOLDER, fileDownload.FileHeader.FileName);
                                                                try
                                                                {
                                                                    if (!IsInsideFolder(FIRMWARE_FILE_FOLDER, fwFile))
                                                                    {
                                                                        throw new IOException(string.Format("Invalid firmware file name {0}", fileDownload.FileHeader.FileName));
                                                                    }
                                                                    if (File.Exists(fwFile))
                                                                    {
                                                                        File.Delete(fwFile);
                                                                    }
                                                                    File.Move(tempFilePath, fwFile);
                                                                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                                                                    {
                                                                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Firmware file transfer successful. File ID:{0}  Temp located at {1}", fileDownload.FileTransferId, tempFilePath);
                                                                    }
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                                                                    {
                                                                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "ERROR trying to save the firmware file into the firmware file path! {0}", e.ToString());
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                                                                {
                                                                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "File tranfer died. File ID:{0}  Transfer result {1}", fileDownload.FileTransferId, fileDownload.TransferResult);
                                                                }
                                                            }
                                                        }
                                                    };
            //register file transfer      
            lock (fileTransfers)
            {
                fileTransfers.Add(fileDownload);
            }
            fileDownload.Start();
            sender.Send(new NnmAck { MessageId = req.MessageId });
        }

        /// <summary>
        /// Uploads the network-manager file from the client folder.
        /// </summary>
        private void SendNetworkManagerFile(NtiConnection sender, NnmFileXferReq req)
        {
            SendFile(sender, req, NETWORK_MANAGER_PATH);
        }

        /// <summary>
        /// Sends the event log as a file. With no logs it replies NoRecords. Otherwise a background
        /// thread writes all logs to a temp GUID file and uploads it, and the temp file is deleted
        /// when the upload is done.
        /// </summary>
        private void SendEventLog(NtiConnection sender, NnmFileXferReq req)
        {
            
            if (!TorririxEventLog.GetInstance().LogsExist())
            {
                sender.Send(new NnmNak {NakReasonCode = NnmNak.NakReason.NoRecords, MessageId = req.MessageId});
            }
            else
            {
                // Written and sent on a separate thread so the message handler does not wait for
                // the log to be written.
                new Thread(() =>
                {
                    try
                    {
                        Guid fileName = Guid.NewGuid();
                        string filePath = Path.Combine(TEMP_FOLDER_PATH, fileName.ToString());
                        using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                        {
                            TorririxEventLog.GetInstance().ReadAllLogs(fs);
                        }
                        // removeFileOnDone is true, so SendFile deletes the temp copy when the
                        // upload finishes.
                        SendFile(sender, req, filePath, true);
                    }
                    catch (Exception e)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error sending event log:{0}", e.ToString());
                        }
                    }
                }) {IsBackground = true}.Start();
            }
        }

        /// <summary>
        /// Same as SendEventLog, but for the call log.
        /// </summary>
        private void SendCallLog(NtiConnection sender, NnmFileXferReq req)
        {
            if (!TorririxCallLog.GetInstance().LogsExist())
            {
                sender.Send(new NnmNak { NakReasonCode = NnmNak.NakReason.NoRecords, MessageId = req.MessageId });
            }
            else
            {
                new Thread(() =>
                {
                    try
                    {
                        Guid fileName = Guid.NewGuid();
                        string filePath = Path.Combine(TEMP_FOLDER_PATH, fileName.ToString());
                        using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                        {
                            TorririxCallLog.GetInstance().ReadAllLogs(fs);
                        }
                        SendFile(sender, req, filePath, true);
                    }
                    catch (Exception e)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error sending event log:{0}", e.ToString());
                        }
                    }
                }) {IsBackground = true}.Start();
            }
        }

        /// <summary>
        /// Starts an upload of filePath. The upload is tracked in fileTransfers until it reaches
        /// Done, and then filePath is deleted when removeFileOnDone is set. A failed delete is only
        /// logged.
        /// </summary>
        private void SendFile(NtiConnection con, NtiNetMsg origReq, string filePath, bool removeFileOnDone = false)
        {
            var fileUpload = new NtiServerFileUpload(con, filePath);
            // The upload is added to fileTransfers before its handler is attached and before it
            // starts, so Done always finds it to remove.
            lock (fileTransfers)
            {
                fileTransfers.Add(fileUpload);
            }
            fileUpload.OnFileTransferState += delegate(object o, OnFileTransferStateArgs args)
            {
                if (args.State == FileTransferState.Done)
                {
                    lock (fileTransfers)
                    {
                        fileTransfers.Remove(args.Transfer);
                    }
                    if (removeFileOnDone)
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception e)
                        {
                            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                            {
                                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Could not delete the temp file {0} after event log download.", e.ToString());
                            }
                        }
                    }
                }
            };
            // The original request is attached before Start so the upload carries it from the
            // beginning.
            fileUpload.OrigReq = origReq;
            fileUpload.Start();
        }

        /// <summary>
        /// Sets the network-manager file version in the token event and adds the "TORRIRIX" prefix
        /// to the token being issued.
        /// </summary>
        private void NetManagerOnBeforeTokenIssued(object sender, NtiOnBeforeTokenEventArgs args)
        {
            args.NetworkManagerVersion = Xrc.NetworkManager.NetworkManagerFileVersion.GetInstance().Version;
            args.TokenToBeIssued = "TORRIRIX" + args.TokenToBeIssued;
        }

        /// <summary>
        /// Grants a login only if FindUserRole finds a match.
        /// </summary>
        private void NetManagerOnAuthRequest(object sender, NtiAuthRequestEventArgs args)
        {
            args.IsAuthorized = FindUserRole(args);
        }        

        /// <summary>
        /// True only when the username is a key in the role table and its stored EncryptedPassword
        /// equals the supplied password, both compared exactly.
        /// </summary>
        private bool FindUserRole(NtiAuthRequestEventArgs args)
        {
            bool foundUserRole = false;
            lock (userRoleLock)
            {
                if (userRolesTab.ContainsKey(args.UserName))
                {
                    if (userRolesTab[args.UserName].EncryptedPassword == args.Password)
                    {
                        foundUserRole = true;
                    }
                }
            }
            return foundUserRole;
        }

        #endregion

        #region STREAMING SERVER MGMT
        /// <summary>
        /// Volatile flag read by the restart loop in StartStreamingServer and cleared by
        /// StopStreamingServer.
        /// </summary>
        private volatile bool runStreamingServer = false;
        /// <summary>
        /// Creates the instance mutex, then, unless a debugger is attached, starts a thread that
        /// runs the streaming-server console and starts it again whenever it exits, for as long as
        /// runStreamingServer is set. Its output and error lines go to the debug log.
        /// </summary>
        private void StartStreamingServer()
        {
            //torririx call controller instance indicator
            talleNiaMutex = new Mutex(true, TALLENIA_MUTEX_NAME);
            // Set before the thread starts, so the loop's first test passes.
            runStreamingServer = true;
            if (Debugger.IsAttached) return;
            new Thread(() =>
            {
                while (runStreamingServer)
                {
                    // Checked on each pass, so attaching a debugger ends the restart loop.
                    if (Debugger.IsAttached)
                    {
                        return;
                    }                    
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Starting Streaming Server. {0}", DateTime.UtcNow.ToString());
                    }
                    // The child is started by relative name from the folder of this executable.
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    Debug.Assert(path != null, "path != null");
                    // Sets the whole process's current folder; the child is found there and
                    // inherits it.
                    Directory.SetCurrentDirectory(path);

                    Process streamingServer = new Process();

                    streamingServer.StartInfo.UseShellExecute = false;
                    // Needed for the output and error events to be raised.
                    streamingServer.EnableRaisingEvents = true;
                    streamingServer.StartInfo.RedirectStandardOutput = true;
                    streamingServer.StartInfo.RedirectStandardError = true;
                    streamingServer.StartInfo.RedirectStandardInput = true;
                    streamingServer.StartInfo.FileName = @"TORRIRIXStreamingServerConsole.exe";
                    streamingServer.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs args)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, args.Data);
                        }
                    };
                    streamingServer.OutputDataReceived += delegate(object sender, DataReceivedEventArgs args)
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, args.Data);
                        }
                    };
                    streamingServer.Start();
                    try
                    {
                        // RealTime can fail without the needed rights; the catch only logs and the
                        // server runs at its normal priority.
                        streamingServer.PriorityClass = ProcessPriorityClass.RealTime;
                    }
                    catch (System.ComponentModel.Win32Exception e)
                    {
                        // Only a privileged user may raise a process to real-time priority
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_WARN, "Streaming Server priority not raised: {0}", e.Message);
                    }
                    streamingServer.PriorityBoostEnabled = true;
                    // Asynchronous line reading starts after Start; each line raises the matching
                    // event above.
                    streamingServer.BeginOutputReadLine();
                    streamingServer.BeginErrorReadLine();
                    // Blocks until the server exits; the loop then tests runStreamingServer again
                    // and restarts it if still set.
                    streamingServer.WaitForExit();
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Streaming Server Exit. {0}", DateTime.UtcNow.ToString());
                    }
                }
            }).Start();
        }

        /// <summary>
        /// Releases the instance mutex and, unless a debugger is attached, stops the restart loop
        /// and kills every process with the streaming-server name, including ones this controller
        /// did not start.
        /// </summary>
        private void StopStreamingServer()
        {
            // The instance indicator goes with the streaming server; the next start makes a new one
            talleNiaMutex.Close();
            // Under a debugger no server process was started, so only the mutex is closed.
            if (Debugger.IsAttached) return;
            // Cleared before the kill so the restart loop does not start the server again when
            // WaitForExit returns.
            runStreamingServer = false;
            Process[] runningProcs = Process.GetProcessesByName(STREAMING_SERVER_CONSOLE_NAME);
            foreach (Process proc in runningProcs)
            {
                proc.Kill();
            }
        }
        #endregion
        #region NML UPGRADES
        private void UpgradeNml()
        {
            //some stuff just started getting called multiple times, probably the service gets called
            //mutiple times back to back, so need to make sure that we have a physical nml file prior to moving.
            if (File.Exists(NEW_NETWORK_MANAGER_PATH))
            {
                // The staged file is moved in: the current one becomes the ".old" backup,
                // replacing any earlier backup.
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "New network manager detectd.  Moving into client folder.");
                }
                try
                {
                    if (File.Exists(NETWORK_MANAGER_PATH))
                    {
                        if (File.Exists(BACKUP_NETWORK_MANAGER))
                        {
                            File.Delete(BACKUP_NETWORK_MANAGER);
                        }
                        // File.Move throws when the destination exists, hence the delete of the
                        // old backup first.
                        File.Move(NETWORK_MANAGER_PATH, BACKUP_NETWORK_MANAGER);
                    }
                    // After this move no staged file is left, so the next construction does
                    // nothing here.
                    File.Move(NEW_NETWORK_MANAGER_PATH, NETWORK_MANAGER_PATH);
                }
                catch (Exception e)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR])
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "There was a problem installing the new nml.  Attempting to restore backup. {0}", e);
                    }
                    //move the backup back if the new one isnt there.
                    if (!File.Exists(NETWORK_MANAGER_PATH))
                    {
                        // The backup goes back only when the move left no file at the client path.
                        if (File.Exists(BACKUP_NETWORK_MANAGER))
                        {
                            File.Move(BACKUP_NETWORK_MANAGER, NETWORK_MANAGER_PATH);
                        }
                    }
                }
            }
        }

        #endregion

        #region CLASS MEMBERS
        /// <summary>
        /// Alias lookup filled by SetupSipContactLookup; field initializers run before the
        /// constructor body, so it exists when the constructor fills it.
        /// </summary>
        private Dictionary<string, SipContactLookupEntry> sipContactDict = new Dictionary<string, SipContactLookupEntry>();

        /// <summary>
        /// Uploads and downloads in progress, locked on the list itself; each is added when it
        /// starts and removed when it reaches Done.
        /// </summary>
        private List<NtiServerFileTransfer> fileTransfers = new List<NtiServerFileTransfer>();
        /// <summary>
        /// Connections subscribed to OnNnmReceived, locked on the list itself, so each connection
        /// is subscribed only once.
        /// </summary>
        private List<NtiConnection> trackingConnections = new List<NtiConnection>();
        #endregion
    }
}
