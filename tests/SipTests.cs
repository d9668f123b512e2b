using System;
using System.Linq;
using System.Threading;
using NnmMessaging.Torririx;
using TalleNia.Xrc.TrustedConnection.Messages;
using TorririxConfigurationLib;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// The running service with one gateway on 127.0.0.2 (played by a SipTestPeer) and SIP
    /// contacts for a group, a radio and the prompt menu.
    /// </summary>
    public class SipTests : IDisposable
    {
        private readonly SipTestPeer gateway = new SipTestPeer(TorririxConfiguration.DEFAULT_SIP_LISTEN_PORT);
        private readonly SiteTestPeer site = new SiteTestPeer();
        private readonly RunningService service;

        public SipTests()
        {
            service = new RunningService(cfg =>
            {
                cfg.SiteInfoList.Add(new TorririxSiteInfo { SiteId = 5, Alias = "Hill", Host = "127.0.0.1", Port = site.Port });
                cfg.SipResources.Add(new TorririxSipResourceInfo { Alias = "gw", Host = "127.0.0.2", Port = gateway.Port });
                cfg.SipContacts.Add(new SipContactLookupEntry { Alias = "dispatch", Unit = new TorririxUnit { Type = UnitType.Group, Id = 7 } });
                cfg.SipContacts.Add(new SipContactLookupEntry { Alias = "radio42", Unit = new TorririxUnit { Type = UnitType.Su, Id = 42 } });
                cfg.SipContacts.Add(new SipContactLookupEntry { Alias = "menu", Unit = new TorririxUnit { Type = UnitType.Prompt } });
            });
        }

        public void Dispose()
        {
            service.Dispose();
            site.Dispose();
            gateway.Dispose();
        }

        private static string Events()
        {
            return RunningService.LogText(TorririxController.EVENTLOG_FOLDER);
        }

        private string GatewayEvent(bool connected)
        {
            // bool.ToString gives True or False, so it is lowered to match the log; for port 40123
            // and true this yields <SIPConnectionEvent Connected="true" Port="40123".
            return "<SIPConnectionEvent Connected=\"" + connected.ToString().ToLower() + "\" Port=\"" + gateway.Port + "\"";
        }

        /// <summary>
        /// Waits for the gateway's first answered ping (the first goes 5 s after start).
        /// </summary>
        private void WaitForGateway()
        {
            RunningService.WaitFor(() => Events().Contains(GatewayEvent(true)), 10, "the gateway's connect event");
        }

        /// <summary>
        /// Types a console command, again every half second, until the output that follows holds
        /// the text (5 s at most).
        /// </summary>
        private void Ask(string command, string text)
        {
            // Only output after this point counts, so text left by an earlier command cannot
            // satisfy the check.
            int start = service.Output.Length;
            for (int i = 0; i < 10 && !service.Output.Substring(start).Contains(text); i++)
            {
                service.Command(command);
                Thread.Sleep(500);
            }
            Assert.Contains(text, service.Output.Substring(start));
        }

        [Fact]
        public void PingsFollowTheGatewayIntoEventLogAndNetworkManagerStatus()
        {
            using (var client = new NnmTestClient(TorririxConfiguration.DEFAULT_NETWORK_MANAGER_CONNECTION_PORT))
            {
                client.Login(TorririxConfiguration.DEFAULT_USERNAME, TorririxConfiguration.DEFAULT_PASSWORD);
                // Each call asks for gateway status and expects exactly one gateway entry.
                Func<bool> connected = () =>
                {
                    client.Send(new NnmTorririxGatewayStatusReq());
                    return ((NnmTorririxGatewayStatusResp)client.Receive()).GatewayStatusList.Single().Connected;
                };
                Assert.False(connected());
                WaitForGateway();
                Assert.True(connected());

                gateway.AnswersOptions = false;
                // An unanswered ping or two is no disconnection: the gateway has 20 s to answer
                Thread.Sleep(8000);
                Assert.DoesNotContain(GatewayEvent(false), Events());
                Assert.True(connected());
                // Unanswered pings must then end in a disconnect event within 30 s, and the status
                // follows it.
                RunningService.WaitFor(() => Events().Contains(GatewayEvent(false)), 30, "the gateway's disconnect event");
                Assert.False(connected());
            }
        }

        [Fact]
        public void InviteToAContactReachesTheControllerWithItsUnit()
        {
            WaitForGateway();
            // dispatch maps to group 7; the 30000 in the expected line is the audio port in the
            // peer's SDP offer.
            gateway.Send(gateway.Request("INVITE", "dispatch", "call-group", "call-group", 1));
            service.WaitForOutput("Inbound Group Request: 7 Media To:30000");
        }

        [Fact]
        public void InviteFromAnUnknownHostIsDeclined()
        {
            using (var stranger = new SipTestPeer(TorririxConfiguration.DEFAULT_SIP_LISTEN_PORT))
            {
                stranger.Send(stranger.Request("INVITE", "dispatch", "call-stranger", "stranger", 1));
                stranger.Expect("SIP/2.0 603 Decline");
            }

            // Nor is a host that writes the gateway's address into its Via
            WaitForGateway();
            using (var stranger = new SipTestPeer(TorririxConfiguration.DEFAULT_SIP_LISTEN_PORT, "127.0.0.3"))
            {
                stranger.Send(gateway.Request("INVITE", "menu", "call-via", "via", 1));
                Assert.StartsWith("SIP/2.0 603 Decline", stranger.Expect("SIP/2.0 "));
            }
        }

        [Fact]
        public void InviteToAnUnregisteredUnitIsRejectedWithACallFailedEvent()
        {
            WaitForGateway();
            // radio42 is SU 42, which no site has registered, so the call is declined and logged
            // with an InboundPrivate call record.
            gateway.Send(gateway.Request("INVITE", "radio42", "call-radio", "call-radio", 1));
            gateway.Expect("SIP/2.0 603");
            RunningService.WaitFor(() => Events().Contains("<Description>SU not registered</Description>"), 5, "the call failed event");
            Assert.Contains("<CallRecord NetworkID=\"0\" CallId=\"call-radio\" CallType=\"InboundPrivate\"", Events());
        }

        [Fact]
        public void ByeAndCancelEndTheSessionAndFreeTheGateway()
        {
            WaitForGateway();
            // nobody is not a configured contact, yet a session is created and the gateway
            // assigned, as the sr output shows.
            gateway.Send(gateway.Request("INVITE", "nobody", "call-cancel", "call-cancel", 1));
            service.WaitForOutput("Inbound SIP Session created TorririxSipInboundSession CallId:call-cancel");
            Ask("sr", "IsAssigned:True");
            // The CANCEL reuses the INVITE's branch and CSeq number, which is how SIP matches it
            // to that transaction.
            gateway.Send(gateway.Request("CANCEL", "nobody", "call-cancel", "call-cancel", 1));
            // Expect discards what it skips, so the 487 for the INVITE must come before the 200
            // for the CANCEL.
            gateway.Expect("SIP/2.0 487");
            gateway.Expect("SIP/2.0 200");
            Ask("sr", "IsAssigned:False");

            gateway.Send(gateway.Request("INVITE", "menu", "call-bye", "call-bye", 1));
            string ok = gateway.Expect("SIP/2.0 200");
            string tag = SipTestPeer.Header(ok, "To").Split(new[] { "tag=" }, StringSplitOptions.None)[1];
            // ACK keeps CSeq 1 of the INVITE it acknowledges; the BYE is a new request in the
            // dialog and takes 2.
            gateway.Send(gateway.Request("ACK", "menu", "call-bye", "ack", 1, tag));
            service.WaitForOutput("SIP Session State Change to Incall");
            gateway.Send(gateway.Request("BYE", "menu", "call-bye", "bye", 2, tag));
            gateway.Expect("SIP/2.0 200");
            Ask("sr", "IsAssigned:False");
        }

        [Fact]
        public void ARadiosCallInvitesTheGatewayAndIsIncallOnItsAnswer()
        {
            var radio = new TorririxUnit { Type = UnitType.Su, Id = 100 };
            WaitForGateway();
            // The call request is sent only after the site has received the service's call watch.
            site.Expect<XrcTcWatchCall>();
            site.Send(new XrcTcNetCallRequest { Radio = radio, Port = 40000 });
            // The service then waits for digits, and the dial string becomes the user part of the
            // INVITE to the gateway.
            Ask("running", "InterconnectState:WaitingForPhoneNumber");
            site.Send(new XrcTcDialString { From = radio, DialString = "5551234" });

            string invite = gateway.Expect("INVITE sip:5551234@127.0.0.2:" + gateway.Port + " ");
            // The offer carries the phone's keys as telephone-events as well as PCMU audio
            Assert.Matches(@"m=audio \d+ RTP/AVP 0 101\r\n", invite);
            Assert.Contains("a=rtpmap:101 telephone-event/8000\r\na=fmtp:101 0-15\r\n", invite);
            // Answering with the peer's SDP must make the service ACK and move the session to
            // Incall; the expected output starts with the INVITE's Call-ID.
            gateway.Send(SipTestPeer.Response(invite, "200 OK", SipTestPeer.Sdp));
            gateway.Expect("ACK ");
            service.WaitForOutput(SipTestPeer.Header(invite, "Call-ID") + "|CALL ID?|Unknown|SIP Session State Change to Incall");
        }
    }
}
