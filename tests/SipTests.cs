using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NnmMessaging.Connections;
using NnmMessaging.Torririx;
using TalleNia.TorririxSip;
using TalleNia.XmlLogger;
using TorririxConfigurationLib;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// The SIP server with one gateway on 127.0.0.2 (played by a SipTestPeer) and two SIP
    /// contacts. The controller's own handlers, which its Start hooks, are hooked here by name.
    /// </summary>
    public class SipTests : IDisposable
    {
        // The SIP core binds its port on the first Start in this process only (StartTests' controller
        // may come first, with the default configuration): every test uses the default port.
        private static readonly int listenPort = TorririxConfiguration.DEFAULT_SIP_LISTEN_PORT;
        private readonly TorririxController controller = TorririxController.GetInstance();
        private readonly TorririxSipServer server = TorririxSipServer.GetInstance();
        private readonly SipTestPeer gateway = new SipTestPeer(listenPort);
        private readonly BlockingCollection<TorririxSipInboundSession> invites = new BlockingCollection<TorririxSipInboundSession>();
        /// <summary>What hears the INVITEs the server hands on (the controller's handler or the test's).</summary>
        private SipInviteHandler inviteHandler;

        public SipTests()
        {
            TorririxConfiguration cfg = TorririxConfiguration.GetInstance();
            cfg.SipListenPorts.Clear();
            cfg.SipListenPorts.Add(new TorririxSipListenPort(listenPort));
            cfg.SipResources.Clear();
            cfg.SipResources.Add(new TorririxSipResourceInfo { Alias = "gw", Host = "127.0.0.2", Port = gateway.Port });
            cfg.SipContacts.Clear();
            cfg.SipContacts.Add(new SipContactLookupEntry { Alias = "dispatch", Unit = new TorririxUnit { Type = UnitType.Group, Id = 7 } });
            cfg.SipContacts.Add(new SipContactLookupEntry { Alias = "radio42", Unit = new TorririxUnit { Type = UnitType.Su, Id = 42 } });
            Controller<Action>("SetupSipContactLookup")();
            TorririxEventLog.GetInstance().Start();
            server.Start();
        }

        public void Dispose()
        {
            server.OnSipInviteReceived -= inviteHandler;
            server.Stop();
            gateway.Dispose();
            TorririxEventLog.GetInstance().Stop();
        }

        private T Controller<T>(string method) where T : class
        {
            return Delegate.CreateDelegate(typeof(T), controller, method) as T;
        }

        private static void WaitFor(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 20 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        private TorririxSipResource Resource()
        {
            return server.GetAllSipGateways().Single();
        }

        private static string EventLogText()
        {
            var ms = new MemoryStream();
            TorririxEventLog.GetInstance().ReadAllLogs(ms);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        private void Hook(SipInviteHandler handler)
        {
            inviteHandler = handler;
            server.OnSipInviteReceived += handler;
        }

        /// <summary>
        /// Waits for the gateway's first answered ping (the first one goes 5 s after Start), then
        /// sends an INVITE for the user from it (its Via branch is the Call-ID).
        /// </summary>
        private void Invite(string user, string callId)
        {
            WaitFor(() => Resource().IsAvailable, 10);
            gateway.Send(gateway.Request("INVITE", user, callId, callId, 1));
        }

        [Fact]
        public void PingsFollowTheGatewayIntoEventLogAndNetworkManagerStatus()
        {
            var netManager = new NtiServerNetManager { AcceptSocketPort = 0 };
            netManager.OnAuthRequest += (s, a) => a.IsAuthorized = true;
            netManager.OnNtiConnection += Controller<EventHandler<NtiConnectionEventArgs>>("NetManagerOnOnNtiConnection");
            netManager.Start();
            using (var client = new NnmTestClient(netManager.AcceptSocketPort))
            {
                client.Login("user", "password");
                Func<bool> connected = () =>
                {
                    client.Send(new NnmTorririxGatewayStatusReq());
                    var status = ((NnmTorririxGatewayStatusResp)client.Receive()).GatewayStatusList.Single();
                    Assert.Equal(gateway.Port, status.Port);
                    return status.Connected;
                };
                Assert.False(connected());
                WaitFor(connected, 10);
                Assert.Contains("Connected=\"true\" Port=\"" + gateway.Port + "\"", EventLogText());

                gateway.AnswersOptions = false;
                WaitFor(() => !connected(), 15);
                WaitFor(() => EventLogText().Contains("Connected=\"false\" Port=\"" + gateway.Port + "\""), 5);
            }
            netManager.Stop();
        }

        [Fact]
        public void InviteToAContactReachesTheControllerWithItsUnit()
        {
            Hook(invites.Add);
            Invite("dispatch", "call-contact");

            Assert.True(invites.TryTake(out TorririxSipInboundSession session, 10000));
            Assert.Equal("call-contact", session.CallId);
            Assert.Equal(UnitType.Group, session.InviteTargetType);
            Assert.Equal(7, session.TargetId);
            Assert.Equal(30000, session.OutMediaPort);
            session.State = SipSessionState.Shutdown;
            gateway.Expect("SIP/2.0 603");
        }

        [Fact]
        public void InviteFromAnUnknownHostIsDeclined()
        {
            using (var stranger = new SipTestPeer(listenPort))
            {
                stranger.Send(stranger.Request("INVITE", "dispatch", "call-stranger", "stranger", 1));
                stranger.Expect("SIP/2.0 603 Decline");
            }
        }

        [Fact]
        public void InviteToAnUnregisteredUnitIsRejectedWithACallFailedEvent()
        {
            Hook(Controller<SipInviteHandler>("HandleSipInvite"));
            Invite("radio42", "call-unregistered");

            gateway.Expect("SIP/2.0 603");
            WaitFor(() => EventLogText().Contains("call-unregistered"), 5);
            Assert.Contains("SU not registered", EventLogText());
            Assert.False(Resource().IsAssigned);
        }

        [Fact]
        public void ByeAndCancelEndTheSessionAndFreeTheGateway()
        {
            Hook(invites.Add);
            Invite("dispatch", "call-cancel");
            Assert.True(invites.TryTake(out TorririxSipInboundSession cancelled, 10000));
            gateway.Send(gateway.Request("CANCEL", "dispatch", "call-cancel", "call-cancel", 1));
            gateway.Expect("SIP/2.0 487");
            gateway.Expect("SIP/2.0 200");
            Assert.Equal(SipSessionState.Shutdown, cancelled.State);
            Assert.False(Resource().IsAssigned);

            Invite("dispatch", "call-bye");
            Assert.True(invites.TryTake(out TorririxSipInboundSession answered, 10000));
            answered.AcceptRequest(40000);
            string ok = gateway.Expect("SIP/2.0 200");
            Assert.Contains("m=audio 40000", ok);
            string tag = SipTestPeer.Header(ok, "To").Split(new[] { "tag=" }, StringSplitOptions.None)[1];
            gateway.Send(gateway.Request("ACK", "dispatch", "call-bye", "ack", 1, tag));
            WaitFor(() => answered.State == SipSessionState.Incall, 5);
            gateway.Send(gateway.Request("BYE", "dispatch", "call-bye", "bye", 2, tag));
            gateway.Expect("SIP/2.0 200");
            Assert.Equal(SipSessionState.Shutdown, answered.State);
            Assert.False(Resource().IsAssigned);
        }

        [Fact]
        public void OutboundSessionInvitesTheGatewayAndAcksItsAnswer()
        {
            WaitFor(() => Resource().IsAvailable, 10);
            SipOutboundSession session = server.GetOutboundSession();
            session.SendRequest("5551234", 40000);

            string invite = gateway.Expect("INVITE sip:5551234@127.0.0.2:" + gateway.Port + " ");
            Assert.Equal(session.CallId, SipTestPeer.Header(invite, "Call-ID"));
            Assert.Contains("m=audio 40000", invite);
            gateway.Send(SipTestPeer.Response(invite, "200 OK", SipTestPeer.Sdp));
            gateway.Expect("ACK ");
            WaitFor(() => session.State == SipSessionState.Incall, 5);
            Assert.Equal(30000, session.OutMediaPort);

            session.State = SipSessionState.Shutdown;
            gateway.Expect("BYE ");
            Assert.False(Resource().IsAssigned);
        }
    }
}
