/*
 * Each test starts the service, logs a client in on the default network manager port and asks for
 * one job, then checks the typed answer and the files in the controller's folders. Ask ties every
 * answer to its request by type and MessageId, and NakReason and Download build on it. FolderWith
 * resets a folder to known contents before the service starts, and one shared byte pattern serves
 * as every file's content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using NnmMessaging;
using NnmMessaging.auth;
using NnmMessaging.FileXfer;
using NnmMessaging.Torririx;
using TorririxConfigurationLib;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// Each network manager job asked of the running service by a client logged in over TCP.
    /// Each test starts the service and is done well inside the minute of the key check.
    /// </summary>
    public class NmJobsTests
    {
        /// <summary>
        /// The pattern is 70000 bytes of i*7 truncated to a byte (i = 40 gives 280, stored as 24),
        /// so a file that is cut short or mixed up fails the byte comparison.
        /// </summary>
        private static readonly byte[] file = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();

        private static NnmTestClient LoggedIn(string userName = TorririxConfiguration.DEFAULT_USERNAME, string password = null)
        {
            var client = new NnmTestClient(TorririxConfiguration.DEFAULT_NETWORK_MANAGER_CONNECTION_PORT);
            // A successful login answers with NnmLoginToken. A null password means the default
            // password.
            Assert.IsType<NnmLoginToken>(client.Login(userName, password ?? TorririxConfiguration.DEFAULT_PASSWORD));
            return client;
        }

        private static RunningService Service(Action<TorririxConfiguration> configure = null, IDictionary<string, string> environment = null)
        {
            // A null configure becomes a no-op lambda, and the environment is passed on as given,
            // null included.
            return new RunningService(configure ?? (c => { }), environment);
        }

        // Sends the request and takes its answer, of type T with the request's MessageId.
        private static T Ask<T>(NnmTestClient client, NtiNetMsg req) where T : NtiNetMsg
        {
            int id = client.Send(req);
            // The very next message must be the answer. Any other message arriving first fails the
            // test, as does an answer carrying another MessageId.
            var answer = Assert.IsType<T>(client.Receive());
            Assert.Equal(id, answer.MessageId);
            return answer;
        }

        private static int NakReason(NnmTestClient client, NtiNetMsg req)
        {
            return Ask<NnmNak>(client, req).NakReasonCode;
        }

        private static byte[] Download(NnmTestClient client, NtiNetMsg req)
        {
            return client.ReceiveFile(Ask<NnmFileXferHeader>(client, req));
        }

        // Sends a file of the given type and finds it in the folder.
        private static void UploadLandsIn(string folder, int fileType, string fileName)
        {
            // Emptying the folder first means the only file found there is the upload.
            FolderWith(folder);
            using (Service())
            using (var client = LoggedIn())
            {
                int reqId = client.Send(new NnmFileXferReq { FileType = fileType });
                // The transfer's order: NnmFileXferReady comes first and carries the transfer id,
                // then the Ack for the request. SendFile uses that id, and the header's Ack must
                // arrive before the file is checked on disk.
                var ready = Assert.IsType<NnmFileXferReady>(client.Receive());
                Assert.Equal(reqId, Assert.IsType<NnmAck>(client.Receive()).MessageId);
                int headerId = client.SendFile(ready.FileTransferId, fileName, file, file.Length);
                Assert.Equal(headerId, Assert.IsType<NnmAck>(client.Receive()).MessageId);
                Assert.Equal(file, File.ReadAllBytes(Path.Combine(folder, fileName)));
            }
        }

        // Asks for the list of a folder holding two files.
        private static void ListGivesTheFilesOf<T>(string folder, NtiNetMsg req, Func<T, List<string>> list) where T : NtiNetMsg
        {
            FolderWith(folder, "a", "b");
            using (Service())
            using (var client = LoggedIn())
            {
                // The names are sorted because the order the service lists them in is not checked.
                Assert.Equal(new[] { "a", "b" }, list(Ask<T>(client, req)).OrderBy(n => n));
            }
        }

        // The folder holding only the given files.
        private static void FolderWith(string folder, params string[] fileNames)
        {
            // Deleting the folder with its contents and creating it again leaves nothing from
            // earlier tests.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            foreach (string fileName in fileNames)
                File.WriteAllBytes(Path.Combine(folder, fileName), file);
        }

        private static string[] FileNames(string folder)
        {
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void InfoGivesTheVersionTheKeyAndTheRebootCount()
        {
            using (Service())
            using (var client = LoggedIn())
            {
                var info = Ask<NnmNtiInfoResp>(client, new NnmNtiInfoReq());
                Assert.Equal(TorririxVersion.Version, info.NtiVersion);
                Assert.Equal(4, info.NtiVersionTypeNum);
                Assert.Equal("TORRIRIX0001", info.NtiKey);
                // The expected count is the first eight bytes of the reboot count file as an
                // Int64, in the machine's byte order.
                Assert.Equal(BitConverter.ToInt64(File.ReadAllBytes(TorririxController.REBOOT_COUNT_LOC), 0), info.NtiReboots);
            }
        }

        [Fact]
        public void TimeGetGivesTheUtcTime()
        {
            using (Service())
            using (var client = LoggedIn())
            {
                string time = Ask<NnmTimeReturn>(client, new NnmTimeGet()).TimeString;
                // The time must parse in this fixed English format and fall within a minute of
                // UtcNow either side.
                DateTime utc = DateTime.ParseExact(time, "ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
                Assert.InRange(utc, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            }
        }

        [Fact]
        public void TimeSetWithATimeThatDoesNotParseIsNaked()
        {
            using (Service())
            using (var client = LoggedIn())
            {
                // A time string that does not parse gets a Nak with reason 0.
                Assert.Equal(0, NakReason(client, new NnmTimeSet { TimeString = "no time at all" }));
            }
        }

        [Fact]
        public void RebootIsAckedThenRunsShutdown()
        {
            string toolLog = Path.GetTempFileName();
            using (Service(null, RunningService.ToolLog(toolLog)))
            using (var client = LoggedIn())
            {
                Ask<NnmAck>(client, new NnmReboot());
                // The Ack comes first. The shutdown stub's "shutdown /r" line in the tool log
                // shows the reboot then ran.
                RunningService.WaitFor(() => File.ReadAllText(toolLog).Contains("shutdown /r"), 10, "shutdown /r in " + toolLog);
            }
            File.Delete(toolLog);
        }

        [Fact]
        public void ConfigGetGivesTheConfiguration()
        {
            using (Service(c => c.Alias = "Hill box"))
            using (var client = LoggedIn())
            {
                // The returned bytes must load as a configuration and carry the alias configured
                // at start.
                byte[] config = Ask<NnmTorririxConfigReturn>(client, new NnmGetConfig()).config;
                Assert.True(TorririxConfiguration.Load(new MemoryStream(config)));
                Assert.Equal("Hill box", TorririxConfiguration.GetInstance().Alias);
            }
        }

        [Fact]
        public void ConfigSaveSavesTheNewValuesAndNaksBrokenXml()
        {
            using (Service())
            using (var client = LoggedIn())
            {
                // The new configuration is built and serialised in the test's own singleton, then
                // sent as the save job's bytes.
                TorririxConfiguration.Default();
                TorririxConfiguration.GetInstance().Alias = "Vale box";
                var config = new MemoryStream();
                TorririxConfiguration.GetInstance().SaveToFile(config);
                Ask<NnmAck>(client, new NnmTorririxSaveConfig { Config = config.ToArray() });
                Assert.Contains("Vale box", File.ReadAllText(TorririxController.CONFIG_FILE_LOC));

                // Truncated XML gets a Nak with reason 21.
                Assert.Equal(21, NakReason(client, new NnmTorririxSaveConfig { Config = Encoding.UTF8.GetBytes("<TorririxConfiguration><Alias>") }));
            }
        }

        [Fact]
        public void SiteStatusListsTheConfiguredSites()
        {
            using (Service(c => c.SiteInfoList.Add(new TorririxSiteInfo { SiteId = 3, Alias = "Hill", Host = "127.0.0.1", Port = 50099 })))
            using (var client = LoggedIn())
            {
                var site = Ask<NnmTorririxSiteStatusResp>(client, new NnmTorririxSiteStatusReq()).SiteStatusList.Single();
                // No peer is started on port 50099, so the site shows as not connected.
                Assert.Equal("3 Hill 127.0.0.1 False", $"{site.SiteNo} {site.Alias} {site.Host} {site.Connected}");
            }
        }

        [Fact]
        public void GatewayStatusListsTheConfiguredGateways()
        {
            using (Service(c => c.SipResources.Add(new TorririxSipResourceInfo { Alias = "Pbx", Host = "127.0.0.1", Port = 5070 })))
            using (var client = LoggedIn())
            {
                var gateway = Ask<NnmTorririxGatewayStatusResp>(client, new NnmTorririxGatewayStatusReq()).GatewayStatusList.Single();
                // No peer is started on port 5070, so the gateway shows as not connected.
                Assert.Equal("Pbx 127.0.0.1 5070 False", $"{gateway.Alias} {gateway.Host} {gateway.Port} {gateway.Connected}");
            }
        }

        [Fact]
        public void VoicePromptUploadLandsInThePromptFolder()
        {
            UploadLandsIn(TorririxController.PROMPT_FILE_FOLDER, NnmOpCode.TorririxVoicePromptFileReceive, "hello.wav");
        }

        [Fact]
        public void VoicePromptListGivesThePromptFiles()
        {
            ListGivesTheFilesOf<NnmTorririxVoicePromptListResp>(TorririxController.PROMPT_FILE_FOLDER, new NnmTorririxVoicePromptListReq(), r => r.VoicePromptList);
        }

        [Fact]
        public void VoicePromptDeleteRemovesOneOrAllButNothingOutsideTheFolder()
        {
            FolderWith(TorririxController.PROMPT_FILE_FOLDER, "a.wav", "b.wav", "c.wav");
            using (Service())
            using (var client = LoggedIn())
            {
                Ask<NnmAck>(client, new NnmTorririxFileTypePromptDelete { VoicePromptFileName = "a.wav" });
                Assert.Equal(new[] { "b.wav", "c.wav" }, FileNames(TorririxController.PROMPT_FILE_FOLDER));

                // A name that climbs out of the prompt folder is refused as Invalid, and the
                // configuration file it points at still exists.
                Assert.Equal(NnmNak.NakReason.Invalid, NakReason(client, new NnmTorririxFileTypePromptDelete { VoicePromptFileName = "../config/config.xml" }));
                Assert.True(File.Exists(TorririxController.CONFIG_FILE_LOC));

                // The name "ALL" removes every file in the prompt folder.
                Ask<NnmAck>(client, new NnmTorririxFileTypePromptDelete { VoicePromptFileName = "ALL" });
                Assert.Empty(FileNames(TorririxController.PROMPT_FILE_FOLDER));
            }
        }

        [Fact]
        public void FirmwareUploadLandsInTheFirmwareFolder()
        {
            UploadLandsIn(TorririxController.FIRMWARE_FILE_FOLDER, NnmOpCode.TorririxFirmwareFileReceive, "fw.zip");
        }

        [Fact]
        public void FirmwareListGivesTheFirmwareFiles()
        {
            ListGivesTheFilesOf<NnmFirmwareFileListResp>(TorririxController.FIRMWARE_FILE_FOLDER, new NnmFirmwareFileListReq(), r => r.FileNames);
        }

        [Fact]
        public void FirmwareRemoveDeletesTheFile()
        {
            FolderWith(TorririxController.FIRMWARE_FILE_FOLDER, "a.zip", "b.zip");
            using (Service())
            using (var client = LoggedIn())
            {
                Ask<NnmAck>(client, new NnmFirmwareRemove { FileName = "a.zip" });
                Assert.Equal(new[] { "b.zip" }, FileNames(TorririxController.FIRMWARE_FILE_FOLDER));
            }
        }

        [Fact]
        public void FirmwareUpgradeExtractsAZipToTheInstallFolderRunsTheSetupHelperAndNaksAnythingElse()
        {
            // notzip.zip holds the plain byte pattern, not a zip archive, and the refused upgrade
            // below uses it.
            FolderWith(TorririxController.FIRMWARE_FILE_FOLDER, "notzip.zip");
            using (var zip = new ZipFile())
            {
                // fw.zip holds one entry, TalleNiaSetup.msi, with the pattern bytes as its
                // content.
                zip.AddEntry("TalleNiaSetup.msi", file);
                zip.Save(Path.Combine(TorririxController.FIRMWARE_FILE_FOLDER, "fw.zip"));
            }
            string toolLog = Path.GetTempFileName();
            using (Service(null, RunningService.ToolLog(toolLog)))
            using (var client = LoggedIn())
            {
                Ask<NnmAck>(client, new NnmFirmwareUpgrade { FileName = "fw.zip" });
                string setup = Path.Combine(TorririxController.PROGRAM_INSTALL_FILES_FOLDER, "TalleNiaSetup.msi");
                // The installer is read straight after the Ack, so the extraction is done by the
                // time the Ack arrives.
                Assert.Equal(file, File.ReadAllBytes(setup));
                RunningService.WaitFor(() => Regex.IsMatch(File.ReadAllText(toolLog), RunningService.SetupHelperUpgrade), 10, "the setup helper in " + toolLog);

                // No Nak followed the upgrade's Ack: the next answer is this request's own
                Assert.Equal(NnmNak.NakReason.Invalid, NakReason(client, new NnmFirmwareUpgrade { FileName = "notzip.zip" }));
                // A refused upgrade leaves the install files alone
                Assert.True(File.Exists(setup));
                // The Install folder is not private to a test run
                File.Delete(setup);
            }
            File.Delete(toolLog);
        }

        [Fact]
        public void EventLogDownloadGivesTheLogUntilItIsCleared()
        {
            using (Service())
            using (var client = LoggedIn())
            {
                // The download waits for the boot event with status Starting to be logged, so the
                // log is not empty when asked for.
                RunningService.WaitFor(() => RunningService.LogText(TorririxController.EVENTLOG_FOLDER).Contains("Starting"), 10, "the boot event");
                string log = Encoding.UTF8.GetString(Download(client, new NnmFileXferReq { FileType = NnmOpCode.TorririxEventLogRequest }));
                Assert.Contains("Status=\"Starting\"", log);

                Ask<NnmAck>(client, new NnmEventLogClear());
                Assert.Equal(NnmNak.NakReason.NoRecords, NakReason(client, new NnmFileXferReq { FileType = NnmOpCode.TorririxEventLogRequest }));
            }
        }

        [Fact]
        public void CallLogDownloadGivesTheLogUntilItIsCleared()
        {
            var req = new NnmFileXferReq { FileType = NnmOpCode.TorririxCallLogRequest };
            using (Service())
            using (var client = LoggedIn())
            {
                // With no call log yet the request gets NoRecords. The file written next is
                // returned unchanged, and NnmAirLoggerClear empties it again.
                Assert.Equal(NnmNak.NakReason.NoRecords, NakReason(client, req));
                File.WriteAllBytes(Path.Combine(TorririxController.CALL_LOG_FOLDER, TorririxController.CALL_LOG_FILENAME), file);
                Assert.Equal(file, Download(client, req));

                Ask<NnmAck>(client, new NnmAirLoggerClear());
                Assert.Equal(NnmNak.NakReason.NoRecords, NakReason(client, req));
            }
        }

        [Fact]
        public void UserRolesGetGivesTheDefaultAdmin()
        {
            using (Service())
            using (var client = LoggedIn())
            {
                var role = Ask<NnmUserRolesRespI18N>(client, new NnmUserRolesReqI18N()).UserRoleFile.UserRoles.Single();
                Assert.Equal(TorririxConfiguration.DEFAULT_USERNAME, role.Username);
                // The default role's stored password equals the default login password.
                Assert.Equal(TorririxConfiguration.DEFAULT_PASSWORD, role.EncryptedPassword);
            }
        }

        [Fact]
        public void UserRolesSaveIsWrittenAndUsedAtTheNextLogin()
        {
            var save = new NnmUserRolesSaveI18N();
            save.UserRoleFile.UserRoles.AddLast(new NtiUserRoleI18N { Username = "jo", EncryptedPassword = "J0HASH", ModifiedDate = DateTime.UtcNow, UserType = 2 });
            try
            {
                using (Service())
                {
                    using (var client = LoggedIn())
                    {
                        Ask<NnmAck>(client, save);
                    }
                    // Logging in as "jo" while the same service still runs shows the saved roles
                    // are used at once.
                    LoggedIn("jo", "J0HASH").Dispose();
                }
                // The saved file gives the roles after a restart
                using (Service())
                using (var client = new NnmTestClient(TorririxConfiguration.DEFAULT_NETWORK_MANAGER_CONNECTION_PORT))
                {
                    // After the restart the default admin is refused, so the saved file replaced
                    // the default role list.
                    Assert.IsType<NnmNak>(client.Login(TorririxConfiguration.DEFAULT_USERNAME, TorririxConfiguration.DEFAULT_PASSWORD));
                    Assert.IsType<NnmLoginToken>(client.Login("jo", "J0HASH"));
                }
            }
            finally
            {
                // Removing the saved role file lets later tests log in as the default admin again.
                File.Delete(TorririxController.USER_ROLE_LOC);
            }
        }

        [Fact]
        public void SignedUserRoleGivesTheRoleOfAKnownUserOnly()
        {
            using (Service())
            using (var client = LoggedIn())
            {
                Assert.Equal(0, Ask<NnmSignedUserRoleResp>(client, new NnmSignedUserRoleReq { userName = TorririxConfiguration.DEFAULT_USERNAME }).AccessUserRole);
                // The default user gets role 0. A user not in the role list gets BadAuth.
                Assert.Equal(NnmNak.NakReason.BadAuth, NakReason(client, new NnmSignedUserRoleReq { userName = "nobody" }));
            }
        }

        [Fact]
        public void ClientFileDownloadGivesTheNml()
        {
            // The client folder holds a file named "nml" with the pattern, which the
            // NtifileRequest download must return.
            FolderWith(TorririxController.CLIENT_FOLDER, "nml");
            using (Service())
            using (var client = LoggedIn())
            {
                Assert.Equal(file, Download(client, new NnmFileXferReq { FileType = NnmOpCode.NtifileRequest }));
            }
        }

        [Fact]
        public void FileByPathGivesAFileUnderTheDataFolderOnly()
        {
            using (Service())
            using (var client = LoggedIn())
            {
                Assert.Equal(File.ReadAllBytes(TorririxController.CONFIG_FILE_LOC), Download(client, new NnmFileXferReqPath { FileName = TorririxController.CONFIG_FILE_LOC }));
                // A path that climbs out of the data folder with ".." is refused as Invalid.
                Assert.Equal(NnmNak.NakReason.Invalid, NakReason(client, new NnmFileXferReqPath { FileName = Path.Combine(TorririxController.PROGRAM_DATA_FOLDER, "../etc/hostname") }));
            }
        }
    }
}
