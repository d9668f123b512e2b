/*
 * Each test starts the service with one site, two SIP resources, three contacts and a PIN, then
 * registers SU 42 with group 7 at the site. The helpers then play the SIP and site sides of a call
 * in order. Call waits for the gateway, sends INVITE, takes the 200 and sends the ACK. SiteAnswers
 * takes the service's call request, replies Incall with a port and waits for that target. The
 * tests check state through repeated console commands (WaitForShown), log lines and the written
 * call records.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using TalleNia.Xrc.TrustedConnection.Messages;
using TorririxConfigurationLib;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// Calls through the running service, with a radio site (network 3, site 5) played by a
    /// SiteTestPeer, a SIP gateway on 127.0.0.2 played by a SipTestPeer, and the streaming-server
    /// stand-in. SU 42 and group 7 register at the site. A second phone calls through a gateway on
    /// 127.0.0.1, which the service keeps out of its outbound calls and gateway lists.
    /// </summary>
    public class CallsTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so each peer's port is known when
        /// the configure lambda below reads site.Port and gateway.Port.
        /// </summary>
        private readonly SiteTestPeer site = new SiteTestPeer();
        private readonly SipTestPeer gateway = new SipTestPeer(TorririxConfiguration.DEFAULT_SIP_LISTEN_PORT);
        private readonly SipTestPeer phone = new SipTestPeer(TorririxConfiguration.DEFAULT_SIP_LISTEN_PORT, "127.0.0.1");
        private readonly RunningService service;

        public CallsTests()
        {
            service = new RunningService(cfg =>
            {
                cfg.NetworkId = 3;
                cfg.SiteInfoList.Add(new TorririxSiteInfo { SiteId = 5, Alias = "Hill", Host = "127.0.0.1", Port = site.Port });
                cfg.SipResources.Add(new TorririxSipResourceInfo { Alias = "gw", Host = "127.0.0.2", Port = gateway.Port });
                cfg.SipResources.Add(new TorririxSipResourceInfo { Alias = "phone", Host = "127.0.0.1", Port = phone.Port });
                // The three contacts give the aliases the INVITEs use. "menu" is a Prompt unit, so
                // a call to it goes through the keypad prompts rather than straight to a radio.
                cfg.SipContacts.Add(new SipContactLookupEntry { Alias = "dispatch", Unit = Unit(UnitType.Group, 7) });
                cfg.SipContacts.Add(new SipContactLookupEntry { Alias = "radio42", Unit = Unit(UnitType.Su, 42) });
                cfg.SipContacts.Add(new SipContactLookupEntry { Alias = "menu", Unit = Unit(UnitType.Prompt, 0) });
                // KeyInAPrivateCall keys in PIN 1234. The DTMF hangup switch is what lets the
                // "###" in HangUpSequenceOrByeEndsTheCallAndWritesItsRecord end a call.
                cfg.RequirePin = true;
                cfg.PinAccessList.Add(new TorririxPinAccessEntry("ops", 1234));
                cfg.IsDtmfHangupEnabled = true;
            });
            // The registration is sent only after the service has sent the site its XrcTcWatchReg,
            // so the site link is known to be up.
            site.Expect<XrcTcWatchReg>();
            site.Send(new XrcTcSuReg { Su = Unit(UnitType.Su, 42), GroupList = { Unit(UnitType.Group, 7) }, Timestamp = 10 });
            // Once this line shows, calls to radio42 and dispatch find their units registered.
            service.WaitForOutput("Accepted and processed XrcTcSuReg");
        }

        public void Dispose()
        {
            // The service stops before its peers, so it does not see them vanish while it is still
            // running.
            service.Dispose();
            gateway.Dispose();
            phone.Dispose();
            site.Dispose();
        }

        private static TorririxUnit Unit(UnitType type, int id)
        {
            return new TorririxUnit { Type = type, Id = id };
        }

        /// <summary>
        /// Types the console command until it prints the text; fails after 10 s.
        /// </summary>
        private void WaitForShown(string command, string text)
        {
            // The text must appear more often than before the latest command, not merely be
            // present. If "InterconnectState:Incall" already showed twice from an earlier call, a
            // third showing is needed. Each round takes at least 300 ms, so the 10 s limit allows
            // about thirty tries.
            var clock = Stopwatch.StartNew();
            // The count is taken again at the start of each round. Text that a previous round's
            // command printed late is absorbed into it rather than passing the check.
            for (int before = Count(text); ; before = Count(text))
            {
                service.Command(command);
                Thread.Sleep(300);
                if (Count(text) > before)
                    return;
                Assert.True(clock.ElapsedMilliseconds < 10000, "'" + command + "' never showed " + text);
            }
        }

        private int Count(string text)
        {
            // Regex.Escape makes the text match literally, so its colons and other characters are
            // not read as pattern syntax.
            return Regex.Matches(service.Output, Regex.Escape(text)).Count;
        }

        /// <summary>
        /// Waits until the gateway takes calls: once it has answered the service's first ping and
        /// while no call holds it.
        /// </summary>
        private void WaitForGateway()
        {
            // The console command "sr" prints the gateway state, and each round sends it again
            // until a new "IsAvailable:True" appears.
            WaitForShown("sr", "IsAvailable:True");
        }

        /// <summary>
        /// The phone (through the gateway, once it takes calls, unless another is given) calls the
        /// contact and acks the answer; returns the answer.
        /// </summary>
        private string Call(string contact, string callId, SipTestPeer from = null)
        {
            // Only the default path waits for the gateway. A peer that is passed in, such as the
            // phone, is used at once.
            if (from == null)
            {
                WaitForGateway();
                from = gateway;
            }
            from.Send(from.Request("INVITE", contact, callId, callId, 1));
            string ok = from.Expect("SIP/2.0 200");
            // The ACK carries the To tag of the 200 answer, as SIP needs for the ACK of a 2xx to
            // match the dialog.
            from.Send(from.Request("ACK", contact, callId, callId + "ack", 1, Tag(ok)));
            return ok;
        }

        /// <summary>
        /// On a prompt menu call, the phone keys in the PIN, a private call and the radio, each after
        /// its prompt.
        /// </summary>
        private void KeyInAPrivateCall(SipTestPeer from, int media, string radio)
        {
            // The digits go to the media port taken from the answer's SDP. Each later group waits
            // for the service's next prompt line, so no digits are sent before the service expects
            // them.
            from.SendDigits("1234#1", media);
            service.WaitForOutput("Sending prompt ID: 9");
            from.SendDigits("77#", media);
            service.WaitForOutput("Sending prompt ID: 15");
            from.SendDigits(radio + "#", media);
        }

        private static string Tag(string response)
        {
            // This takes everything after "tag=" in the To header. A To header without a tag makes
            // the index 1 throw.
            return SipTestPeer.Header(response, "To").Split(new[] { "tag=" }, StringSplitOptions.None)[1];
        }

        private static int MediaPort(string sdpMessage)
        {
            // This reads the first "m=audio" port of the SDP. Without such a line the empty group
            // makes int.Parse throw.
            return int.Parse(Regex.Match(sdpMessage, @"m=audio (\d+)").Groups[1].Value);
        }

        /// <summary>
        /// The site takes the call it is asked for (on ipscPort).
        /// </summary>
        private void SiteAnswers(UnitType type, int id, int ipscPort)
        {
            var req = site.Expect<XrcTcNetCallRequest>();
            Assert.Equal(type, req.Radio.Type);
            Assert.Equal(id, req.Radio.Id);
            // The reply reuses the request's MessageId and unit, so the service can match it to
            // its own request.
            site.Send(new XrcTcNetCallResponse { MessageId = req.MessageId, Target = req.Radio, Result = TcCallRequestResultCode.Incall, Port = ipscPort });
            // Target type 0 is the site's audio on the given IPSC port. The gateway's side appears
            // as type 1 (see the next test).
            service.WaitForOutput("Add target type 0 127.0.0.1:" + ipscPort);
        }

        [Fact]
        public void InviteToARegisteredGroupOrSuBringsTheSiteIntoTheCall()
        {
            // The service adds the gateway as a target before the site is asked, as the next line
            // checks.
            Call("dispatch", "call-group");
            service.WaitForOutput("Add target type 1 127.0.0.2:30000");
            SiteAnswers(UnitType.Group, 7, 6000);
            WaitForShown("running", "InterconnectState:Incall");
            // A group call is set up as type 2. The SU call below is type 3, and the prompt-built
            // private call in PromptCallTakesPinCallTypeAndTargetOnTheKeypadThenHandsTheCallOver
            // is type 6.
            Assert.Matches(@"Setup \d+ type 2", service.Output);

            // The site leaves: the call ends and the phone is hung up
            site.Send(new XrcTcNetCallDisconnect { Target = Unit(UnitType.Group, 7) });
            gateway.Expect("BYE ");

            Call("radio42", "call-su");
            // A new port keeps the awaited "Add target" line distinct from the one left by the
            // group call.
            SiteAnswers(UnitType.Su, 42, 6002);
            WaitForShown("running", "InterconnectState:Incall");
            Assert.Matches(@"Setup \d+ type 3", service.Output);

            // Another phone's call to the radio in that call is declined, or, through the prompts,
            // turned away with their reject prompt and hung up
            RunningService.WaitFor(() => RunningService.LogText(TorririxController.EVENTLOG_FOLDER).Contains("Connected=\"true\" Port=\"" + phone.Port + "\""), 10, "the second gateway's connect event");
            phone.Send(phone.Request("INVITE", "radio42", "call-su-2", "call-su-2", 1));
            // Radio 42 is already in the call set up above, so a direct INVITE to it gets 603.
            phone.Expect("SIP/2.0 603");
            // Passing the phone skips WaitForGateway, which only watches the gateway on 127.0.0.2.
            int media = MediaPort(Call("menu", "call-menu", phone));
            service.WaitForOutput("Sending prompt ID: 2");
            KeyInAPrivateCall(phone, media, "42");
            phone.Expect("BYE ");
        }

        [Fact]
        public void PendingSiteRingsThePhoneUntilItsFinalReply()
        {
            Call("radio42", "call-pending");
            var req = site.Expect<XrcTcNetCallRequest>();
            // The Pending reply has no port, so no target is added yet.
            site.Send(new XrcTcNetCallResponse { MessageId = req.MessageId, Target = req.Radio, Result = TcCallRequestResultCode.Pending });
            WaitForShown("running", "InterconnectState:WaitingForUserAnswer");

            // The final Incall reply reuses the same MessageId, and only then does the site's
            // audio target appear.
            site.Send(new XrcTcNetCallResponse { MessageId = req.MessageId, Target = req.Radio, Result = TcCallRequestResultCode.Incall, Port = 6000 });
            service.WaitForOutput("Add target type 0 127.0.0.1:6000");
            WaitForShown("running", "InterconnectState:Incall");
        }

        [Fact]
        public void PromptCallTakesPinCallTypeAndTargetOnTheKeypadThenHandsTheCallOver()
        {
            int media = MediaPort(Call("menu", "call-menu"));
            service.WaitForOutput("Sending prompt ID: 2");
            // "99#" is not the configured PIN 1234. It draws prompt 18, and the PIN keyed in next
            // is still taken, so a wrong PIN allows another try.
            gateway.SendDigits("99#", media);
            service.WaitForOutput("Sending prompt ID: 18");
            KeyInAPrivateCall(gateway, media, "42");

            SiteAnswers(UnitType.Su, 42, 6000);
            WaitForShown("running", "InterconnectState:Incall");
            Assert.Matches(@"Setup \d+ type 6", service.Output);
        }

        [Fact]
        public void RadioCallDialsTheGatewayAndOverdialsUntilTheSiteHangsUp()
        {
            // For an outbound call the gateway must be available before the site asks, or the dial
            // string would have no gateway to go to.
            WaitForGateway();
            // Here the site opens the call with its own request, and the service must answer it
            // with Incall.
            site.Send(new XrcTcNetCallRequest { Radio = Unit(UnitType.Su, 42), Port = 6004 });
            Assert.Equal(TcCallRequestResultCode.Incall, site.Expect<XrcTcNetCallResponse>().Result);
            WaitForShown("running", "InterconnectState:WaitingForPhoneNumber");
            site.Send(new XrcTcDialString { From = Unit(UnitType.Su, 42), DialString = "5551234" });
            string invite = gateway.Expect("INVITE sip:5551234@127.0.0.2:" + gateway.Port + " ");
            gateway.Send(SipTestPeer.Response(invite, "200 OK", SipTestPeer.Sdp));
            gateway.Expect("ACK ");
            service.WaitForOutput("Add target type 1 127.0.0.2:30000");

            // A dial string sent after the call is up is forwarded as "Dial 9" and recorded as
            // overdialed, not as a new number.
            site.Send(new XrcTcDialString { From = Unit(UnitType.Su, 42), DialString = "9" });
            service.WaitForOutput("Dial 9");
            // The site names the far end as ExtNum 42 in its disconnect, and the gateway then gets
            // a BYE.
            site.Send(new XrcTcNetCallDisconnect { Target = Unit(UnitType.ExtNum, 42) });
            gateway.Expect("BYE ");
            // The record is written only after the call ends, so the test waits for it before
            // reading the log.
            RunningService.WaitFor(() => RunningService.LogText(TorririxController.CALL_LOG_FOLDER).Contains("CallType=\"OutboundPrivate\""), 10, "the call record");
            string record = RunningService.LogText(TorririxController.CALL_LOG_FOLDER);
            Assert.Contains("<SourceId>42</SourceId>", record);
            Assert.Contains("<Dialed>5551234</Dialed>", record);
            Assert.Contains("<Overdialed>9</Overdialed>", record);
        }

        [Fact]
        public void HangUpSequenceOrByeEndsTheCallAndWritesItsRecord()
        {
            int media = MediaPort(Call("radio42", "call-keypad"));
            SiteAnswers(UnitType.Su, 42, 6000);
            // With DTMF hangup enabled, "###" from the phone side hangs up both ends. The gateway
            // gets a BYE and the site gets a disconnect for the SU.
            gateway.SendDigits("###", media);
            gateway.Expect("BYE ");
            Assert.Equal(UnitType.Su, site.Expect<XrcTcNetCallDisconnect>().Target.Type);

            string ok = Call("dispatch", "call-bye");
            SiteAnswers(UnitType.Group, 7, 6002);
            // This is a BYE from the gateway's side, with CSeq 2 and the dialog's To tag. The
            // service must pass it on as a site disconnect for the group.
            gateway.Send(gateway.Request("BYE", "dispatch", "call-bye", "bye", 2, Tag(ok)));
            Assert.Equal(UnitType.Group, site.Expect<XrcTcNetCallDisconnect>().Target.Type);

            RunningService.WaitFor(() => RunningService.LogText(TorririxController.CALL_LOG_FOLDER).Contains("InboundGroup"), 10, "the call records");
            // Splitting on the closing tag gives one piece per record in the order written. The
            // keypad call comes first and the BYE call second, and any text after the last record
            // becomes an extra piece, which is why only two are checked below.
            string[] records = RunningService.LogText(TorririxController.CALL_LOG_FOLDER).Split(new[] { "</CallRecord>" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Contains("CallType=\"InboundPrivate\"", records[0]);
            Assert.Contains("<TargetId>42</TargetId>", records[0]);
            Assert.Contains("<Dialed>radio42</Dialed>", records[0]);
            Assert.Contains("CallType=\"InboundGroup\"", records[1]);
            Assert.Contains("<TargetId>7</TargetId>", records[1]);
            foreach (string record in records.Take(2))
            {
                Assert.Contains("<Line>127.0.0.2:" + gateway.Port + "</Line>", record);
                // A Duration of PT0S would mean the call lasted no time at all.
                Assert.DoesNotContain("Duration=\"PT0S\"", record);
                Assert.Contains("<ShutdownReason>NormalShutdown</ShutdownReason>", record);
            }
        }
    }
}
