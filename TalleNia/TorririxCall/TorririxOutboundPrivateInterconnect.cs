/*
 * Runs an outbound private interconnect call, in which a radio unit on an XRC site dials a phone
 * number that is placed over SIP while media passes through a streaming server. The constructor
 * subscribes to SIP session state changes and to the site's trusted-connection messages. When the
 * session is set to Incall, the State setter requests a streaming server. Its successful setup
 * moves the session to waiting for a number, a matching dial string sends the SIP request, and SIP
 * success adds the PCM target to the streaming server. Later dial strings are forwarded as
 * overdial digits, and setting Shutdown unsubscribes both handlers, frees ports, tears down the
 * streaming server and notifies the site.
 */
using System;
using System.Linq;
using System.Text;
using TalleNia.Xrc.TrustedConnection.Messages;
using TalleNia.Xrc.Site;
using Konnetic.Signalling.Sip;
using Konnetic.Common.Net;
using TorririxConfigurationLib;
using TorririxConfigurationLib.Logging;
using TalleNia.TorririxSip;
using Konnetic.Common;
using TalleNia.Util;
using TalleNia.TorririxPipes.Messages;

namespace TalleNia.TorririxCall
{
    public class TorririxOutboundPrivateInterconnect : TorririxPrivateInterconnectSession
    {
        public TorririxOutboundPrivateInterconnect(SipOutboundSession sipOutSes, int torririxUnitId, TorririxUnit torririxUnit, XrcSite xrcSite, int assignedIpscOutPort)
            : base(sipOutSes, torririxUnitId , torririxUnit.Id, UnitType.ExtNum, xrcSite, assignedIpscOutPort)
        {
            // The site is kept for the setup request's send host and for the disconnect sent at
            // shutdown.
            this.xrcSite = xrcSite;
            // Both subscriptions are removed in the Shutdown branch of the State setter, so these
            // must stay paired with those removals.
            sipOutSes.OnSessionStateChange += new SipSessionStateHandler(OnSipSessionStateChange);
            xrcSite.OnTcMessage += OnSiteMessage;

            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine(sipSession.CallId, this.CallId, TorririxCallType.OutboundPrivate, "New Outbound Private Interconnect Session {0}", this.ToString());
            }
        }


        /// <summary>
        /// Handles only messages about this unit. A dial string counts as the number to call only
        /// while waiting for it, counts as overdial only while in call, and is ignored in any other
        /// state.
        /// </summary>
        private void OnSiteMessage(object sender, XrcTcMsg msg)
        {
            switch (msg.OpCode)
            {
                case XrcTcMsgOpCode.DialString:
                    if (((XrcTcDialString)msg).From.Id == UnitId)
                    {
                        if (IctState == InterconnectState.WaitingForPhoneNumber)
                        {
                            OnReceivedDialString((XrcTcDialString)msg);
                        }
                        else if (IctState == InterconnectState.Incall)
                        {
                            OnReceivedOverdial((XrcTcDialString)msg);
                        }
                    }
                    break;
                case XrcTcMsgOpCode.NetCallDisconnect:
                    // Only a disconnect aimed at this unit as ExtNum counts, and it is ignored
                    // once the session is shut down.
                    if (((XrcTcNetCallDisconnect)msg).Target.Id == UnitId &&
                        ((XrcTcNetCallDisconnect)msg).Target.Type == UnitType.ExtNum &&
                        State != TorririxSessionState.Shutdown)
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(sipSession.CallId, this.CallId, TorririxConfigurationLib.TorririxCallType.OutboundPrivate, "XRC NCD left call.  Call over");
                        }

                        // This only changes the interconnect state; no SIP or streaming server
                        // action is taken here.
                        IctState.Value = InterconnectState.LastSiteLeftCall;
                    }
                    break;
            }
        }

        /// <summary>
        /// Each overdial string is recorded, and it is sent to the streaming server as a dial only
        /// if a server id is already assigned; otherwise it is only recorded.
        /// </summary>
        public void OnReceivedOverdial(XrcTcDialString xrcTcDialString)
        {
            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine(sipSession.CallId, this.CallId, TorririxCallType.OutboundPrivate, "Overdial String Received:{0}", xrcTcDialString.DialString);
            }

                this.OverDialed.Add(xrcTcDialString.DialString);

                if (this.StreamingServerId != null)
                {
                    XssDial xssDial = new XssDial();
                    xssDial.ServerId = this.StreamingServerId;
                    xssDial.DialString = xrcTcDialString.DialString;
                    controller.StreamingServerSend(xssDial);
                }

        }

        private void OnReceivedDialString(XrcTcDialString xrcTcDialString)
        {

            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine(sipSession.CallId, this.CallId, TorririxCallType.OutboundPrivate, "Received Dial String OPI SU:{0} Dial String:{1}", UnitId, xrcTcDialString.DialString);
            }
            // Moving to Incall before sending means any further dial string from the unit is
            // handled as overdial rather than dialed again.
            IctState.Value = InterconnectState.Incall;
            // Dialed keeps the string as received, before the 'P' characters are replaced.
            this.Dialed = xrcTcDialString.DialString;

            try
            {
                // Each 'P' becomes ',' in the message itself, for example "5551234P12" becomes
                // "5551234,12", and that string is what SendRequest gets.
                xrcTcDialString.DialString = xrcTcDialString.DialString.Replace('P', ',');

                ((SipOutboundSession)sipSession).SendRequest(xrcTcDialString.DialString, this.AssignedPcmInUdpPort);
            }
            catch (SipUriFormatException exception)
            {
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(sipSession.CallId, this.CallId, TorririxCallType.OutboundPrivate, "SIP format exception.  Shutting down call {0}", exception.ToString());
                }
                // A number that cannot form a SIP URI ends the call as an error with
                // FailedRouteADN.
                Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.FailedRouteADN);
            }
        }

        /// <summary>
        /// The setter runs its side effects first and stores the new state in the base class last.
        /// </summary>
        public override TorririxSessionState State
        {
            get
            {
                return base.State;
            }

            set
            {
                if (value == TorririxSessionState.Incall)
                {
                    // This starts the streaming server request, and the reply later leads to
                    // OnStreamingServerSetupSuccessful.
                    this.SendStreamingServerRequest();
                    IctState.Value = InterconnectState.WaitingForStreamingServerReply;
                }
                else if (value == TorririxSessionState.Shutdown)
                {
                    // Handlers are removed first so that no site message or SIP state change
                    // reaches the session while it is torn down.
                    xrcSite.OnTcMessage -= OnSiteMessage;
                    this.sipSession.OnSessionStateChange -= this.OnSipSessionStateChange;

                    // The SIP session is moved to Shutdown only when it is not already there.
                    if (sipSession.State != SipSessionState.Shutdown)
                    {
                        sipSession.State = SipSessionState.Shutdown;
                    }

                    // The PCM and IPSC receive ports go back to the shared port collection.
                    TorririxPortCollection.GetInstance().UnassignPcmPort(this.AssignedPcmInUdpPort);
                    TorririxPortCollection.GetInstance().UnassignIpscPort(this.AssignedIpscInUdpPort); 

                    if (this.StreamingServerId != null)
                    {
                        controller.StreamingServerSend(new XssTeardown(this.StreamingServerId));
                    }

                    // The disconnect names this unit as ExtNum so the site can drop it from the
                    // call.
                    XrcTcNetCallDisconnect ncd = new XrcTcNetCallDisconnect();
                    ncd.Target.Type = UnitType.ExtNum;
                    ncd.Target.Id = UnitId;

                    // Send failures are caught and ignored, so the state below is still updated.
                    try
                    {
                        if (this.debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.OutboundPrivate, "Sending TC Net Call Disconnect to {0}", this.xrcSite.Key);
                        }

                        this.xrcSite.Send(ncd);
                    }
                    catch (Exception)
                    {
                    }
                }

                //Finally, update the state of this session.
                base.State = value;
            }
        }

        /// <summary>
        /// After SIP setup, this points the streaming server's PCM output at the far host's media
        /// port; nothing is sent when no server is assigned or the session is not outbound.
        /// </summary>
        protected override void OnSipSessionSetupSuccessful()
        {
            if (StreamingServerId != null && sipSession is SipOutboundSession)
            {
                XssAddTarget msg = new XssAddTarget();
                msg.ServerId = StreamingServerId;
                msg.IpAddr = sipSession.Host;
                // The cast keeps only the low 16 bits of the media port.
                msg.Port = (ushort)((SipOutboundSession)sipSession).OutMediaPort;
                msg.TargetType = TorririxStreamingServerMessage.XSS_TARGET_TYPE_PCM;

                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(sipSession.CallId, this.CallId, TorririxCallType.OutboundPrivate, "Sip Setup Successful.  Sending Streaming Server pcm target: {0}", msg.ToString());
                }

                controller.StreamingServerSend(msg);
            }
        }

        /// <summary>
        /// The server receives IPSC and PCM on the assigned inbound ports, sends IPSC to the site
        /// host on the outbound port, and encodes with the assigned source id and this unit as
        /// target.
        /// </summary>
        protected override XssSetupRequest GetStreamingServerSetupRequest()
        {
            return new XssSetupPrivateInterconnect()
                        {
                            EncodeSrcId = this.AssignedSourceId, 
                            EncodeTgtId = this.UnitId,
                            IpscReceivePort = this.AssignedIpscInUdpPort, 
                            PcmReceivePort = this.AssignedPcmInUdpPort,
                            IpscSendHost = this.xrcSite.HostAddress,
                            IpscSendPort = this.AssignedIpscOutUdpPort
                        };

        }

        protected override void OnStreamingServerSetupSuccessful()
        {
            IctState.Value = InterconnectState.WaitingForPhoneNumber;
        }

        /// <summary>
        /// This call type needs no action on a site reply.
        /// </summary>
        protected override void OnXrcSiteReplyReceived()
        {
        }


        /// <summary>
        /// The result is "Outbound Private Interconnect " followed by the base text, then " XRC
        /// Site:" and the site's text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sessionString = new StringBuilder();

            sessionString.Append("Outbound Private Interconnect ");
            sessionString.Append(base.ToString());
            sessionString.Append(" XRC Site:");
            sessionString.Append(this.xrcSite.ToString());

            return sessionString.ToString();
        }
    }
}
