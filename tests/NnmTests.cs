/*
 * Exercises the server's message link end to end. Each test starts a server on a fresh instance,
 * talks to it through NnmTestClient over TCP, and checks the replies, the connection events and
 * the file transfers the server reports. Handlers set in the constructor stand in for the
 * controller: they admit only the default credentials, prefix issued tokens, and hook each new
 * connection to a handler that starts a download or an upload per request. Connection events and
 * finished transfers land in blocking collections that the tests drain through Take, so events
 * raised on server threads reach the test thread in order.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using NnmMessaging;
using NnmMessaging.auth;
using NnmMessaging.Connections;
using NnmMessaging.FileXfer;
using NnmMessaging.Torririx;
using TorririxConfigurationLib;
using Xunit;

namespace TalleNia.Tests
{
    public class NnmTests : IDisposable
    {
        /// <summary>
        /// Port 0 is set before Start; the tests connect to whatever AcceptSocketPort holds
        /// afterwards.
        /// </summary>
        private readonly NtiServerNetManager server = new NtiServerNetManager { AcceptSocketPort = 0, ComPort = "COM1" };
        private readonly BlockingCollection<NtiConnectionEventArgs> connections = new BlockingCollection<NtiConnectionEventArgs>();
        private readonly BlockingCollection<NtiServerFileTransfer> doneTransfers = new BlockingCollection<NtiServerFileTransfer>();
        /// <summary>
        /// Receives the bytes of a firmware download, compared whole with file at the end.
        /// </summary>
        private readonly MemoryStream downloaded = new MemoryStream();
        private readonly string uploadPath = Path.GetTempFileName();
        /// <summary>
        /// 100000 bytes of i*7 modulo 256 (i = 37 gives 3), more than three of the client's
        /// 30000-byte pieces.
        /// </summary>
        private readonly byte[] file = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();

        public NnmTests()
        {
            // Only the default user name together with the default password is authorized;
            // anything else draws the BadAuth refusal that the refusal test expects.
            server.OnAuthRequest += (s, a) => a.IsAuthorized = a.UserName == TorririxConfiguration.DEFAULT_USERNAME && a.Password == TorririxConfiguration.DEFAULT_PASSWORD;
            server.OnBeforeTokenIssued += (s, a) => a.TokenToBeIssued = "TORRIRIX" + a.TokenToBeIssued;
            // Every event, connect or disconnect, is queued; only a live connection gets the
            // request handler.
            server.OnNtiConnection += (s, a) =>
            {
                connections.Add(a);
                if (a.IsConnected)
                {
                    a.Connection.NnmReceived += OnFileXferReq;
                }
            };
            server.Start();
        }

        // What the controller does with a file transfer request: receive a firmware file, send any other.
        private void OnFileXferReq(object sender, NtiNetMsg msg)
        {
            var connection = (NtiConnection)sender;
            // Every message reaching this handler is taken as a file transfer request; any other
            // message type fails the cast.
            var req = (NnmFileXferReq)msg;
            // A firmware-receive request makes the server download into downloaded; any other file
            // type uploads the temp file, with the request attached as OrigReq.
            NtiServerFileTransfer transfer = req.FileType == NnmOpCode.TorririxFirmwareFileReceive
                ? (NtiServerFileTransfer)new NtiServerFileDownload(connection, downloaded)
                : new NtiServerFileUpload(connection, uploadPath) { OrigReq = req };
            // Only finished transfers are queued, whether they succeeded or lost the link; the
            // tests tell them apart by TransferResult.
            transfer.OnFileTransferState += (o, a) =>
            {
                if (a.State == FileTransferState.Done)
                {
                    doneTransfers.Add(a.Transfer);
                }
            };
            transfer.Start();
            // Only downloads are acknowledged, echoing the request's MessageId; the download tests
            // expect the ready message before this ack.
            if (transfer is NtiServerFileDownload)
            {
                connection.Send(new NnmAck { MessageId = req.MessageId });
            }
        }

        public void Dispose()
        {
            server.Stop();
            File.Delete(uploadPath);
        }

        private static T Take<T>(BlockingCollection<T> events)
        {
            // Waits at most 10 s for an item and fails the test, rather than blocking, when none
            // comes.
            Assert.True(events.TryTake(out T item, 10000));
            return item;
        }

        /// <summary>
        /// Logs in with the default credentials and consumes the resulting connect event, so a
        /// test's later Take sees only what follows.
        /// </summary>
        private NnmTestClient LoggedInClient()
        {
            var client = new NnmTestClient(server.AcceptSocketPort);
            Assert.IsType<NnmLoginToken>(client.Login(TorririxConfiguration.DEFAULT_USERNAME, TorririxConfiguration.DEFAULT_PASSWORD));
            Assert.True(Take(connections).IsConnected);
            return client;
        }

        [Fact]
        public void AdminWithTheDefaultPasswordGetsTheTokenAndIsConnectedUntilItCloses()
        {
            using (var client = new NnmTestClient(server.AcceptSocketPort))
            {
                var token = Assert.IsType<NnmLoginToken>(client.Login(TorririxConfiguration.DEFAULT_USERNAME, TorririxConfiguration.DEFAULT_PASSWORD));
                Assert.StartsWith("TORRIRIX", token.Token);
                NtiConnectionEventArgs connected = Take(connections);
                Assert.True(connected.IsConnected);
            }
            // Leaving the using block closes the socket, which must raise a second event, now
            // disconnected.
            Assert.False(Take(connections).IsConnected);
        }

        [Fact]
        public void MessagesBeforeLoginAndAWrongPasswordAreRefused()
        {
            using (var client = new NnmTestClient(server.AcceptSocketPort))
            {
                client.Send(new NnmTimeGet());
                // Before any login a message is refused with BadAuth, and a wrong password gets
                // the same refusal instead of a token.
                Assert.Equal(NnmNak.NakReason.BadAuth, Assert.IsType<NnmNak>(client.Receive()).NakReasonCode);
                Assert.Equal(NnmNak.NakReason.BadAuth, Assert.IsType<NnmNak>(client.Login(TorririxConfiguration.DEFAULT_USERNAME, "wrong")).NakReasonCode);
                // No refused attempt may raise a connection event.
                Assert.Empty(connections);
            }
        }

        [Fact]
        public void MessagesWithNestedListsAndTheUserRoleFileDecodeBack()
        {
            var sites = new NnmTorririxSiteStatusResp { MessageId = 7 };
            sites.SiteStatusList.Add(new NnmTorririxSiteStatusResp.SiteStatusInfo { SiteNo = 3, Alias = "Hill", Host = "site-a", Connected = true });
            sites.SiteStatusList.Add(new NnmTorririxSiteStatusResp.SiteStatusInfo { SiteNo = 4, Alias = "Vale", Host = "site-b" });
            var gateways = new NnmTorririxGatewayStatusResp();
            gateways.GatewayStatusList.Add(new NnmTorririxGatewayStatusResp.GatewayStatusInfo { Alias = "Pbx", Host = "pbx", Port = 5060, Connected = true });
            var roles = new NnmUserRolesSaveI18N();
            roles.UserRoleFile.UserRoles.AddLast(new NtiUserRoleI18N { Username = "Jürgen", EncryptedPassword = "ABC", ModifiedDate = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), UserType = 2 });
            var stream = new MemoryStream();
            // All four messages go back to back into one stream, so each Read must stop exactly at
            // the end of its own frame.
            foreach (NtiNetMsg msg in new NtiNetMsg[] { sites, gateways, roles, new NnmTimeSet { TimeString = "Mon Jan 06 10:00:00 2020" } })
            {
                NtiNetMsgFrame.Write(msg, stream);
            }

            stream.Position = 0;
            var readSites = Assert.IsType<NnmTorririxSiteStatusResp>(NtiNetMsgFrame.Read(stream));
            Assert.Equal(7, readSites.MessageId);
            Assert.Equal(new[] { "3 Hill site-a True", "4 Vale site-b False" }, readSites.SiteStatusList.Select(s => $"{s.SiteNo} {s.Alias} {s.Host} {s.Connected}"));
            var gateway = Assert.IsType<NnmTorririxGatewayStatusResp>(NtiNetMsgFrame.Read(stream)).GatewayStatusList.Single();
            Assert.Equal("Pbx pbx 5060 True", $"{gateway.Alias} {gateway.Host} {gateway.Port} {gateway.Connected}");
            AssertSameRoles(roles.UserRoleFile, Assert.IsType<NnmUserRolesSaveI18N>(NtiNetMsgFrame.Read(stream)).UserRoleFile);
            Assert.Equal("Mon Jan 06 10:00:00 2020", Assert.IsType<NnmTimeSet>(NtiNetMsgFrame.Read(stream)).TimeString);
            // Past the last frame, Read gives null rather than a message.
            Assert.Null(NtiNetMsgFrame.Read(stream));

            // The user role file on its own, as TorririxUserRoles.bin holds it.
            var encoder = new NtiNetMsgVisitorEncoder(Trident.ByteShift.NtiUtf8, Trident.ByteShift.NtiUtf8);
            roles.UserRoleFile.Accept(encoder);
            var decoder = new NtiNetMsgVisitorDecoder(Trident.ByteShift.NtiUtf8, Trident.ByteShift.NtiUtf8);
            decoder.Populate(encoder.GetBytes());
            var readFile = new NtiUserRoleFileI18N();
            readFile.Accept(decoder);
            AssertSameRoles(roles.UserRoleFile, readFile);
        }

        private static void AssertSameRoles(NtiUserRoleFileI18N expected, NtiUserRoleFileI18N actual)
        {
            // The O format keeps the date's kind and fractional seconds, so a lost UTC kind or
            // lost precision shows up as a difference.
            Func<NtiUserRoleI18N, string> show = r => $"{r.Username} {r.EncryptedPassword} {r.ModifiedDate:O} {r.UserType}";
            Assert.Equal(expected.UserRoles.Select(show), actual.UserRoles.Select(show));
        }

        [Fact]
        public void AFileSentByTheClientArrivesWhole()
        {
            using (var client = LoggedInClient())
            {
                int reqId = client.Send(new NnmFileXferReq { FileType = NnmOpCode.TorririxFirmwareFileReceive });
                var ready = Assert.IsType<NnmFileXferReady>(client.Receive());
                Assert.Equal(reqId, Assert.IsType<NnmAck>(client.Receive()).MessageId);
                // Sends the whole file under the transfer id from the ready message; the server's
                // ack names the header's MessageId.
                int headerId = client.SendFile(ready.FileTransferId, "fw.zip", file, file.Length);
                Assert.Equal(headerId, Assert.IsType<NnmAck>(client.Receive()).MessageId);
            }
            var download = Assert.IsType<NtiServerFileDownload>(Take(doneTransfers));
            Assert.Equal(FileTransferResult.Successful, download.TransferResult);
            Assert.Equal("fw.zip", download.FileHeader.FileName);
            Assert.Equal(file, downloaded.ToArray());
        }

        [Fact]
        public void AFileSentByTheUploadArrivesWholeAtTheClient()
        {
            // The upload sends this temp file, so the file must hold the data before the request
            // goes out.
            File.WriteAllBytes(uploadPath, file);
            using (var client = LoggedInClient())
            {
                int reqId = client.Send(new NnmFileXferReq { FileType = NnmOpCode.NtifileRequest });
                var header = Assert.IsType<NnmFileXferHeader>(client.Receive());
                Assert.Equal(reqId, header.MessageId);
                Assert.Equal(Path.GetFileName(uploadPath), header.FileName);
                // ReceiveFile gathers data messages until the header's FileSize is reached.
                Assert.Equal(file, client.ReceiveFile(header));
            }
            Assert.Equal(FileTransferResult.Successful, Take(doneTransfers).TransferResult);
        }

        [Fact]
        public void ATransferCutOffMidwayEndsWithTheLinkLost()
        {
            using (var client = LoggedInClient())
            {
                client.Send(new NnmFileXferReq { FileType = NnmOpCode.TorririxFirmwareFileReceive });
                var ready = Assert.IsType<NnmFileXferReady>(client.Receive());
                Assert.IsType<NnmAck>(client.Receive());
                // Only 50000 of the 100000 bytes go out before the socket closes, so the download
                // ends with LinkLost rather than Successful.
                client.SendFile(ready.FileTransferId, "fw.zip", file, file.Length / 2);
            }
            Assert.Equal(FileTransferResult.LinkLost, Take(doneTransfers).TransferResult);
        }
    }
}
