/*
 * Couples a SIP call leg to radio traffic on one or more XRC sites, with a streaming server
 * carrying audio between the phone's PCM ports and the sites' IPSC ports. For a call from a phone,
 * setting State to Incall sends the streaming server setup request. Its reply hands control to the
 * derived class, which can then answer the phone and ask every site in siteList for the call; each
 * site that replies Incall is added to the streaming server as a target. IctState holds the
 * interconnect sub-state and the time counted in it, and the session timer polls it to enforce
 * timeouts, ring tones, warnings and closing prompts. siteList is shared with the XRC callbacks
 * and mostly changed under its own lock; it shrinks as sites fail or leave, and an empty list ends
 * the call. Shutdown tears down under lockShutdown, and for inbound calls the State setter then
 * releases ports, the streaming server and the sites.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using TalleNia.Util;
using TalleNia.TorririxSip;
using TalleNia.TorririxPipes;
using TalleNia.TorririxPipes.Messages;
using TorririxConfigurationLib;
using TalleNia.XmlLogger;
using TalleNia.Xrc.Site;
using TalleNia.Xrc.TrustedConnection;
using TalleNia.Xrc.TrustedConnection.Messages;
using TorririxConfigurationLib.Logging;
using TorririxConfigurationLib.Logging.EventLogs;

namespace TalleNia.TorririxCall
{
    /*
     * This class handles an interconnect session between a SIP line and a radio (either
     * console or subscriber unit).
     */
    public abstract class TorririxInterconnectSession : TorririxSession, IStreamingServerUser
    {

        // Constants for timeouts
        private const int TORRIRIX_STREAMING_SERVER_TIMEOUT_MS = 5000;
        /// <summary>
        /// Limit on the wait in WaitingForXrcSiteReply; CheckXrcTimeout plays the
        /// radio-not-available prompt and ends the call with an error once IctState has counted
        /// 5000 ms.
        /// </summary>
        private const int TORRIRIX_XRC_CALLSETUP_TIMEOUT_MS = 5000;
        private const int RING_INDICATION_INTERVAL_MS = 3000;
        /// <summary>
        /// Public limit used by OnSessionTimer: once IctState has counted 2500 ms in
        /// WaitingForPhoneNumber, the call ends with a normal shutdown and Closed, with no prompt
        /// of its own.
        /// </summary>
        public const int RADIO_DIAL_TIMEOUT_MS = 2500;
        /// <summary>
        /// Warnings start this far before a limit. With MaxCallTimeMs at 60000, the call-time tone
        /// may sound from 50000 ms; with InboundRingTimeoutMs at 30000, the single dial-time prompt
        /// may play from 20000 ms.
        /// </summary>
        private const int OFFSET_TO_PLAY_EXPIRED_WARNING_MS = 10000;
        /// <summary>
        /// Least gap between call-time warning tones, measured against lastExpiredPlaytime; the
        /// check runs only on timer ticks, so the real gap is the first tick at or after 2500 ms.
        /// </summary>
        private const int EXPIRED_WARNING_INTERVAL_MS = 2500;

        /// <summary>
        /// Radio id of the call; every XRC reply, disconnect, registration and deregistration is
        /// matched against it, together with unitType, before it affects this session.
        /// </summary>
        public readonly int UnitId;
        /// <summary>
        /// Kind of radio the call targets; it is sent in each XRC net call request and disconnect,
        /// and HandleRegistration and HandleDeregistration act only when it is Su.
        /// </summary>
        private readonly UnitType unitType;
        /// <summary>
        /// Holds the inbound session's To value; the outbound constructor leaves it empty.
        /// </summary>
        public string Dialed = String.Empty;

        // Sip session information, ipsc/udp sockets for receive packets
        private int assignedIpscInUdpPort;
        /// <summary>
        /// Source id handed in by the creator; in this class it is only stored and shown by
        /// ToString.
        /// </summary>
        private int assignedSourceId;
        /// <summary>
        /// Local port the phone's PCM audio arrives on; passed to AcceptRequest when the phone is
        /// answered and returned to TorririxPortCollection when an inbound call shuts down. It
        /// stays 0 when the shorter constructors are used.
        /// </summary>
        private int assignedPcmInUdpPort;
        /// <summary>
        /// Taken from the inbound session's OutMediaPort; here it is only shown by ToString.
        /// </summary>
        private int assignedPcmOutUdpPort;
        /// <summary>
        /// Set only by the outbound constructor; here it is only shown by ToString.
        /// </summary>
        private int assignedIpscOutUdpPort;
        /// <summary>
        /// Host and port of the SIP peer as "host:port", kept for logging.
        /// </summary>
        private string line;
        /// <summary>
        /// Holds either a TorririxSipInboundSession or a SipOutboundSession; type tests on it
        /// decide whether ringing, request rejection and the teardown in ChangeInboundState apply.
        /// </summary>
        protected SipSession sipSession;

        // Different states this interconenct session needs to maintain
        protected StateStopwatch<InterconnectState> IctState = new StateStopwatch<InterconnectState>(InterconnectState.Idle);

        // Track called phone numbers
        public List<string> OverDialed = new List<string>();

        // Xrc sites this interconnect session is linked to
        protected List<XrcSite> siteList = new List<XrcSite>();
        /// <summary>
        /// Sites whose XRC reply was Pending, or whose NetCallResponse could not be read, and which
        /// still await a final answer; HandleXrcNetCallResponse acts only on sites in this list. It
        /// is not guarded by the siteList lock.
        /// </summary>
        protected List<XrcSite> pendingSiteList = new List<XrcSite>();
        /// <summary>
        /// Compared in HandleRegistration with the site where a subscriber unit registers; a
        /// different SiteId counts as the radio roaming.
        /// </summary>
        protected XrcSite xrcSite = null;
        /// <summary>
        /// Time since the last ring tone; RingPhone restarts it, and OnSessionTimer compares it
        /// with InboundRingIntervalMs to space the tones.
        /// </summary>
        protected Stopwatch ringTimer = new Stopwatch();
        /// <summary>
        /// IctState time at which the last call-time warning tone played. Because it starts at 0,
        /// the first tone sounds on the first tick inside the warning window, since that time is
        /// already far above 2500.
        /// </summary>
        private long lastExpiredPlaytime = 0;

        private bool isCallTimeExpiredWarningSent = false;
        /// <summary>
        /// Keeps the dial-time warning to one prompt per ring window; OnSessionTimer sets it when
        /// the prompt plays and clears it on any ringing tick before the window.
        /// </summary>
        private bool isDialTimeExpiredWarningSent = false;

        // Debug logging
        protected TorririxDebug debug = TorririxDebug.GetInstance();

        // Mutual exclusion
        private Object lockShutdown = new Object();
        /// <summary>
        /// Set together with isSuccess when the streaming server setup reply is OK.
        /// </summary>
        protected bool isStreamingServerCreated = false;

        /*
         * Constructor responder - call answered from a sip call.
         */
        protected TorririxInterconnectSession(TorririxSipInboundSession sipInboundSession, int sourceId, UnitType unitType, List<XrcSite> siteList, int pcmInUdpPort, int ipscInUdpPort) : base()
        {
            // Responder path: the inbound session supplies the unit, the called party, the peer
            // address and the outbound media port; the creator supplies the source id, the sites
            // and the local PCM and IPSC ports.
            this.sipSession = sipInboundSession;
            this.AssignedSourceId = sourceId;
            this.unitType = unitType;
            // Keeps the caller's list itself, not a copy, so every later removal from siteList is
            // also seen by anyone else holding that list.
            this.siteList = siteList;
            this.AssignedPcmInUdpPort = pcmInUdpPort;
            this.AssignedIpscInUdpPort = ipscInUdpPort;
            this.AssignedPcmOutUdpPort = sipInboundSession.OutMediaPort;

            // synch with UnitId from inbound session
            this.UnitId = sipInboundSession.TargetId;

            // set line for logging
            this.Line = sipInboundSession.Host + ":" + sipInboundSession.Port;
            this.Dialed = sipInboundSession.To;
            // Only the responder constructors attach this handler; Shutdown and ChangeInboundState
            // remove it before they force the SIP session to Shutdown.
            sipInboundSession.OnSessionStateChange += new SipSessionStateHandler(OnSipSessionStateChange);
        }

        /// <summary>
        /// Variant that leaves both local ports at 0.
        /// </summary>
        protected TorririxInterconnectSession(TorririxSipInboundSession sipInboundSession, int sourceId, UnitType unitType, List<XrcSite> siteList)
            : this(sipInboundSession, sourceId, unitType, siteList, 0, 0)
        {
        }

        /// <summary>
        /// Variant for a single site, wrapped in a new list so that removals never touch a caller's
        /// list.
        /// </summary>
        protected TorririxInterconnectSession(TorririxSipInboundSession sipInboundSession, int sourceId, UnitType unitType, XrcSite site)
        : this(sipInboundSession, sourceId, unitType, new List<XrcSite>() { site })
        {
        }


        // Constructor - initiate
        protected TorririxInterconnectSession(SipOutboundSession sipOutboundSession, int sourceId, int unitId, UnitType unitType, XrcSite xrcSite, int assignedIpscOutPort)
            : base()
        {
            // Save local variables
            this.sipSession = sipOutboundSession;
            // Initiator path: the site is added to the list created by the field initializer, and
            // unlike the responder path no SIP state handler is attached here.
            this.AssignedSourceId = sourceId;
            this.UnitId = unitId;
            this.unitType = unitType;
            this.siteList.Add(xrcSite);
            this.AssignedIpscOutUdpPort = assignedIpscOutPort;

            // Set line for logging
            this.Line = sipOutboundSession.Host + ":" + sipOutboundSession.Port;
        }


        // Streaming server handling
        protected abstract void ProcessStreamingServerMessage(TorririxStreamingServerMessage msg);
        /// <summary>
        /// Derived classes build the XssSetupRequest that SendStreamingServerRequest sends.
        /// </summary>
        protected abstract XssSetupRequest GetStreamingServerSetupRequest();
        /// <summary>
        /// Called after a setup reply with SESSION_RESPONSE_OK, including when the session had
        /// already shut down while waiting.
        /// </summary>
        protected abstract void OnStreamingServerSetupSuccessful();
        /// <summary>
        /// Called when a site's reply reports Incall while sites are still awaited; replies routed
        /// through HandleXrcNetCallResponse also trigger it while the phone is ringing.
        /// </summary>
        protected abstract void OnXrcSiteReplyReceived();
        /// <summary>
        /// Called when the SIP session reports Incall.
        /// </summary>
        protected abstract void OnSipSessionSetupSuccessful();

        /*
         * Override IStreamingServerUser interface
         */
        public void OnStreamingServerMessage(TorririxStreamingServerMessage msg)
        {
            // First see if this is an event we can handle at the top level
            bool isHandled = false;
            // Only LostPcmAudio and MaxCallTimeExceeded events are handled here; they end the call
            // with a normal shutdown and Closed. Any other message, event or not, goes to the
            // derived ProcessStreamingServerMessage.
            if (msg.OpCode == XssEvent.OP_CODE)
            {
                // Check for message type
                XssEvent evt = msg as XssEvent;
                // The as-cast guards against a message that carries the event op code but is
                // another type; such a message falls through to the derived handler.
                if (evt != null)
                {
                    if (evt.EventType == XssEventType.LostPcmAudio || evt.EventType == XssEventType.MaxCallTimeExceeded)
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "SS Lost audio.  Call over.");
                        }
                        Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Closed);
                        isHandled = true;
                    }
                }
            }

            // handle if not already handled
            if (!isHandled)
            {
                this.ProcessStreamingServerMessage(msg);
            }
        }


        /*
         * SIP session state change. Process SIP session state change events.
         */
        protected void OnSipSessionStateChange(SipSessionState state, SipSession sender)
        {
            // Incall passes to the derived hook. A SIP Shutdown ends the session only if the
            // session is not already shut down, so a SIP shutdown that follows the session's own
            // teardown does nothing.
            if (state == SipSessionState.Incall)
            {
                // Process successful call setup
                this.OnSipSessionSetupSuccessful();
            }
            else if (state == SipSessionState.Shutdown && State != TorririxSessionState.Shutdown)
            {
                // Shutdown
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.No_Service, "SIP shutdown.  Shutting down the call.");
                }
                this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Closed);
            }
        }

        /*
         * Play wave file.  Override from base class.
         */
        public override void BlockPlayWave(uint waveId)
        {
            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine(sipSession.CallId, CallId, TorririxCallType.No_Service, "this.sipSession.State : {0}", this.sipSession.State);
            }
            // Prompts are sent only while the SIP leg is Incall and are dropped silently
            // otherwise; for example, the goodbye prompt is not played to a phone that was never
            // answered.
            if (this.sipSession.State == SipSessionState.Incall)
            {
                base.BlockPlayWave(waveId);
            }
        }

        /*
         * Send streaming server command
         */
        protected void SendStreamingServerRequest()
        {
            // Attain a transaction
            TorririxNamedPipeServer.TorririxNpsTransaction t = controller.GetStreamingServerTransaction();
            // The handler is attached before Send so the reply cannot arrive unobserved;
            // OnStreamingServerResponse detaches itself on its first call.
            t.OnStateChange += this.OnStreamingServerResponse;

            // Build streaming server setup request
            XssSetupRequest req = GetStreamingServerSetupRequest();

            // Send the request
            this.IctState.Value = InterconnectState.WaitingForStreamingServerReply;

            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.No_Service, "Sending Streaming Server Setup Request: {0}", req.ToString());
            }
            // IctState moved to WaitingForStreamingServerReply just before this send, so
            // CheckStreamingServerTimeout, run from the session timer, ends the call if no reply
            // arrives within 5000 ms.
            t.Send(req);
        }

        /*
         * Handle streaming server response.
         */
        private void OnStreamingServerResponse(TorririxNamedPipeServer.TransactionState state, TorririxNamedPipeServer.TorririxNpsTransaction sender)
        {
            // Keep track of success
            bool isSuccess = false;

            // Unhook the transaction response
            sender.OnStateChange -= this.OnStreamingServerResponse;

            // Check output from transaction
            switch (state)
            {
                // Success needs the XssSetupPcmToIpscResp op code, a successful cast and a Result
                // equal to SESSION_RESPONSE_OK.
                case TorririxNamedPipeServer.TransactionState.Done:
                    // done - verify the server was set up
                    if (sender.Received.OpCode == XssSetupPcmToIpscResp.OP_CODE)
                    {
                        // Cast to appropriate message
                        XssSetupPcmToIpscResp resp = sender.Received as XssSetupPcmToIpscResp;
                        if (resp != null)
                        {
                            if (resp.Result == TorririxStreamingServerMessage.SESSION_RESPONSE_OK)
                            {
                                // Got an ID - success
                                this.StreamingServerId = resp.ServerId;
                                // PlayWave, XssAddTarget and XssTeardown address the server id
                                // stored here; until it is set, PlayWave sends nothing.
                                isSuccess = isStreamingServerCreated = true;

                                // First check for callskip - shutdown session early
                                if (this.State == TorririxSessionState.Shutdown)
                                {
                                    // Forward shutdown message
                                    if (debug[DebugLvl.TORRIRIX_CLP])
                                    {
                                        debug.LogClpLine(sipSession.CallId, CallId, TorririxCallType.No_Service, "Streaming server setup was successful but session already shutdown.  Ending session.");
                                    }
                                    // The session shut down while the reply was outstanding, so
                                    // the teardown in ChangeInboundState may have found no id, and
                                    // the server is torn down here. isSuccess stays true, so
                                    // OnStreamingServerSetupSuccessful still runs afterwards.
                                    controller.StreamingServerSend(new XssTeardown(this.StreamingServerId));
                                }
                            }
                            else
                            {
                                // Not Success
                                if (debug[DebugLvl.TORRIRIX_CLP])
                                {
                                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.No_Service, "Streaming server setup was not successful.");
                                }
                            }
                        }
                    }
                    // A Done reply with a different opcode, a failed cast or a result other than
                    // SESSION_RESPONSE_OK also leaves isSuccess false and ends in an error shutdown.
                    break;
                // A timeout shuts down here and again below, because isSuccess is false; the
                // second Shutdown finds State already Shutdown and returns. Any other transaction
                // state skips the switch and reaches the error shutdown below.
                case TorririxNamedPipeServer.TransactionState.Timeout:
                    // Timeout
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.Traffic, "Streaming Server Request failed.  Timeout");
                    }
                    this.Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.Error);
                    break;
            }

            // check for success  & handle
            if (isSuccess)
            {
                // Notify
                this.OnStreamingServerSetupSuccessful();
            }
            else
            {
                // Shutdown
                this.Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.Error);
            }
        }


        /*
         * Event on session timer (overridden from base class).  Process different timeouts
         */
        protected override void OnSessionTimer(object sender, System.Timers.ElapsedEventArgs args)
        {
            // Only process timer while in call
            if (this.State != TorririxSessionState.Incall)
            {
                // Every sub-state check, including the streaming server and XRC timeouts, runs
                // only while the session state is Incall; for a call from a phone, that state is
                // set before the streaming server request goes out.
                return;
            }
            //check stream server timeout
            switch (this.IctState.Value)
            {
                // Set by HandleXrcNetCallDisconnect when the last site leaves outside ringing. The
                // call-ended prompt is queued before Shutdown adds its goodbye prompt.
                case InterconnectState.LastSiteLeftCall:
                    // Shutdown - play message and close.
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.No_Service, "Last site left the call.");
                    }
                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_CALL_ENDED);
                    this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Closed);
                    break;
                // Set by OnXrcResponse when a site answers NoPermission. The sites stay in the
                // list, and this tick ends the call with two prompts and Incomplete.
                case InterconnectState.NoPermission:
                    // Shutdown - play message and close.
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.No_Service, "No Permission");
                    }
                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_RADIO_NOT_AVAILABLE);
                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_CALL_ENDED);
                    this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Incomplete);
                    break;
                // Set by HandleXrcNetCallDisconnect when the last site leaves while the phone is
                // still ringing.
                case InterconnectState.RadioDidNotAnswer:
                    // Shutdown - play message and close.
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.No_Service, "Radio did not answer.");
                    }
                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_RADIO_NOT_AVAILABLE);
                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_CALL_ENDED);
                    this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Incomplete);
                    break;
                // Ends the call the same way as LastSiteLeftCall, with the call-ended prompt and
                // Closed.
                case InterconnectState.DtmfShutdownSequenceDetected:
                    // Shutdown - play message and close.
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.No_Service, "Shutting down call due to user DTMF shutdown sequence.");
                    }
                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_CALL_ENDED);
                    this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Closed);
                    break;
                // Call-time limits apply only when a derived class overrides IsCallTimeLimited to
                // return true.
                case InterconnectState.Incall:
                    // Check for call time timeout if call time is limited
                    if (this.IsCallTimeLimited())
                    {
                        // Example with MaxCallTimeMs at 120000: tones sound from 110000 ms at gaps
                        // of 2500 ms or more, then at 120000 the time-expired prompt plays and the
                        // call ends with an error shutdown and MaxCallTime.
                        if (this.IctState.Milliseconds >= TorririxConfigurationLib.TorririxConfiguration.GetInstance().MaxCallTimeMs)
                        {
                            // Call timeout shutdown
                            if (debug[DebugLvl.TORRIRIX_CLP])
                            {
                                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Ending call due to max call timeout call ms now {0}", this.IctState.Milliseconds);
                            }
                            this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_CALL_TIME_EXPIRED);
                            this.Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.MaxCallTime);
                        }
                        else if (this.IctState.Milliseconds >= (TorririxConfigurationLib.TorririxConfiguration.GetInstance().MaxCallTimeMs - OFFSET_TO_PLAY_EXPIRED_WARNING_MS))
                        {
                            // Send expired warning on interval
                            if (this.IctState.Milliseconds - this.lastExpiredPlaytime >= EXPIRED_WARNING_INTERVAL_MS)
                            {
                                // Send warning.
                                if (debug[DebugLvl.TORRIRIX_CLP])
                                {
                                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Playing end call warning.");
                                }
                                this.lastExpiredPlaytime = this.IctState.Milliseconds;
                                // The warning tone plays in both directions, so the radio side
                                // hears it too, and unlike BlockPlayWave it does not depend on the
                                // SIP state.
                                this.PlayWave(TorririxStreamingServerMessage.TONE_440_HZ_75_MS, TorririxStreamingServerMessage.WAV_DIR_BOTH);
                            }
                        }
                    }
                    break;
                // Example with InboundRingTimeoutMs at 30000 and InboundRingIntervalMs at 4000: a
                // ring tone sounds each time ringTimer reaches 4000 ms, the dial-time prompt plays
                // once from 20000 ms, and at 30000 ms the radio-not-available prompt plays and the
                // call ends Incomplete.
                case InterconnectState.WaitingForUserAnswer:
                    if (this.IctState.Milliseconds >= TorririxConfigurationLib.TorririxConfiguration.GetInstance().InboundRingTimeoutMs)
                    {
                        // Ring timeout reached.  Shutdown call.
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.Traffic, "Ending call due to inbound ring timeout.");
                        }
                        this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_RADIO_NOT_AVAILABLE);
                        this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Incomplete);
                    }
                    else
                    {
                        // Play ring to phone if timer overflowed
                        if (this.ringTimer.ElapsedMilliseconds >= TorririxConfigurationLib.TorririxConfiguration.GetInstance().InboundRingIntervalMs)
                        {
                            if (debug[DebugLvl.TORRIRIX_CLP])
                            {
                                debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.Traffic, "Sending ring tone");
                                debug.LogClpLine(this.sipSession.CallId, this.CallId, TorririxCallType.Traffic, String.Format("ringTimer.ElapsedMilliseconds : {0}, TorririxConfiguration.GetInstance().InboundRingIntervalMs : {1}", this.ringTimer.ElapsedMilliseconds, TorririxConfigurationLib.TorririxConfiguration.GetInstance().InboundRingIntervalMs));
                            }
                            this.RingPhone();
                        }
                        else
                        {
                            // Give the warning once, 10 seconds before the ring timeout
                            if (this.IctState.Milliseconds >= TorririxConfigurationLib.TorririxConfiguration.GetInstance().InboundRingTimeoutMs - OFFSET_TO_PLAY_EXPIRED_WARNING_MS)
                            {
                                // Give warning
                                if (!this.isDialTimeExpiredWarningSent)
                                {
                                    if (debug[DebugLvl.TORRIRIX_CLP])
                                    {
                                        debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Sending dial time expired warning.");
                                    }
                                    // The flag is set before the prompt so later ticks in the
                                    // window skip it; a ringing tick before the window clears it
                                    // again, which re-arms the warning if the ring time starts
                                    // over.
                                    this.isDialTimeExpiredWarningSent = true;
                                    this.PlayWave(TorririxStreamingServerMessage.PROMPT_DIAL_TIME_EXPIRED);
                                }
                            }
                            else
                            {
                                // reset warning flag
                                this.isDialTimeExpiredWarningSent = false;
                            }
                        }
                    }
                    break;
                // Only the timeout is checked here; the reply itself is handled in
                // OnStreamingServerResponse.
                case InterconnectState.WaitingForStreamingServerReply:
                    // Check timeout streaming server
                    this.CheckStreamingServerTimeout();
                    break;
                case InterconnectState.WaitingForXrcSiteReply:
                    // Check timeout XRC
                    this.CheckXrcTimeout();
                    break;
                // No prompt is played for a dial timeout; the call simply ends Closed.
                case InterconnectState.WaitingForPhoneNumber:
                    // Check timeout
                    if (this.IctState.Milliseconds >= RADIO_DIAL_TIMEOUT_MS)
                    {
                        // Shutdown.
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Ending call due to dial timeout.");
                        }
                        this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Closed);
                    }
                    break;
                // Set by HandleRegistration or HandleDeregistration when the subscriber unit moves
                // or leaves.
                case InterconnectState.RadioRoamed:
                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_RADIO_NOT_AVAILABLE);
                    this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Incomplete);
                    break;
                // Ends the call with Error and no prompt of its own; only Shutdown's goodbye
                // prompt is queued.
                case InterconnectState.InformXrcNoResources:
                    // Shutdown
                    this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Error);
                    break;
            }
        }

        /*
         * Determine if the interconnect has a call time limit.  Default returns no call time limit.
         * Derived classes that are call time limited - override and implement.
         */
        protected virtual bool IsCallTimeLimited()
        {
            // With this default, the Incall branch of OnSessionTimer never checks MaxCallTimeMs.
            return false;
        }

        /*
         * Check streaming server timeout
         */
        private void CheckStreamingServerTimeout()
        {
            // Counted from the moment IctState took WaitingForStreamingServerReply in
            // SendStreamingServerRequest.
            if (this.IctState.Milliseconds >= TORRIRIX_STREAMING_SERVER_TIMEOUT_MS)
            {
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Ending call due to streaming server timeout.");
                }
                this.Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.Error);
            }
        }

        /*
         * Send XRC request
         */
        protected void SendXrcRequest()
        {
            // Send an XRC request for each site - needed at interconenct level for site tracking
            lock (siteList)
            {
                // The lock is held for the whole loop, so removals made under it by reply handlers
                // wait until every request is sent.
                foreach (XrcSite site in siteList)
                {
                    SendXrcRequest(site);
                }
            }
        }


        protected void SendXrcRequest(XrcSite site)
        {
            // The state is set for each site in turn, so the XRC timeout watches the requests as a
            // group rather than each site.
            this.IctState.Value = InterconnectState.WaitingForXrcSiteReply;

            // Make request
            XrcTcNetCallRequest req = new XrcTcNetCallRequest();
            req.Radio.Type = this.unitType;
            req.Radio.Id = this.UnitId;
            // The request names the radio by type and id and carries the local IPSC in port.
            req.Port = this.AssignedIpscInUdpPort;

            // Attain a transaction
            XrcTrustedNetServer.XrcTcTrans t = site.GetTransaction();
            // OnXrcResponse finds the site again by SiteId and NetworkId and detaches itself once
            // the transaction leaves Waiting.
            t.OnTransResult += this.OnXrcResponse;

            // Send the request
            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Sending XRC request for call to site {0} - Port {1}", site.Key, this.AssignedIpscInUdpPort);
            }
            t.Send(req);
        }

        /*
         * handle XRC site disconnect while active interconnect call
         */
        public void HandleXrcSiteDisconnect(XrcSite site)
        {
            lock (siteList)
            {
                // A site not in the list, such as one already removed by a reply, is ignored.
                if (siteList.Contains(site))
                {
                    // Site is connected - remove and check for site empty and shutdown.
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Site {0} disconnected, removing from call.", site.Key);
                    }
                    // Removing the last site both runs OnLastSiteLeftCall and shuts down at once,
                    // unlike HandleXrcNetCallDisconnect, which only sets a state for the timer.
                    siteList.Remove(site);
                    if (this.siteList.Count == 0)
                    {
                        // All sites gone - end call - play screen and shutdown
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Ending call due to last site gone.");
                        }
                        this.OnLastSiteLeftCall();
                        this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Closed);
                    }
                }
            }

        }

        /*
         * Handle net call messages
         */
        public void HandleXrcNetCallResponse(XrcSite site, XrcTcNetCallResponse msg)
        {
            // Handles NetCallResponse messages that arrive outside the request transaction, and
            // only for sites in pendingSiteList and for this unit; a null message or any other
            // site is ignored.
            if (msg != null)
            {
                // See if this is pending
                if (this.pendingSiteList.Contains(site))
                {
                    // Check type and id
                    if (msg.Target.Type == this.unitType && this.UnitId == msg.Target.Id)
                    {
                        // See if this is out of pending
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "XRC Response UnitID:{0} Result:{1} Message:{2}", this.UnitId, msg.Result.ToString(), msg.ToString());
                        }

                        // Check result code
                        if (msg.Result == TcCallRequestResultCode.Incall)
                        {
                            // incall - create add target message
                            if (this.IctState.Value == InterconnectState.WaitingForXrcSiteReply || this.IctState.Value == InterconnectState.WaitingForUserAnswer)
                            {
                                // Notifies the derived class while sites are awaited or the phone
                                // is ringing, so a site leaving Pending counts as a reply.
                                this.OnXrcSiteReplyReceived();
                            }
                            XssAddTarget tgt = new XssAddTarget();
                            tgt.ServerId = this.StreamingServerId;
                            tgt.IpAddr = site.HostAddress;
                            tgt.Port = (UInt16)msg.Port;
                            tgt.TargetType = TorririxStreamingServerMessage.XSS_TARGET_TYPE_IPSC;
                            if (debug[DebugLvl.TORRIRIX_CLP])
                            {
                                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "0000 Sending XSS add target {0}", tgt.ToString());
                            }
                            // The site joins the audio path at its host address and the port from
                            // the message, and then leaves pendingSiteList.
                            this.controller.StreamingServerSend(tgt);

                            // Remove from pending site list
                            this.pendingSiteList.Remove(site);
                        }
                        else if (msg.Result == TcCallRequestResultCode.Pending)
                        {
                            // keep pending
                            if (debug[DebugLvl.TORRIRIX_CLP])
                            {
                                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "XRC removed due to pending state.  No busy q for interconenct.");
                            }
                            // A repeated Pending keeps the site pending and logs a
                            // resource-request event with the site, the unit and the UTC time.
                            TorririxEventLog log = TorririxEventLog.GetInstance();
                            TorririxTrackResourceReqEvent rec
                                = new TorririxConfigurationLib.Logging.EventLogs.TorririxTrackResourceReqEvent();
                            rec.SiteId = site.SiteId;
                            rec.TargetId = this.UnitId;
                            rec.Time = DateTime.UtcNow;
                            log.Log(rec);
                        }
                        else
                        {
                            // Other result - remove site from call
                            if (debug[DebugLvl.TORRIRIX_CLP])
                            {
                                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "XRC removed due to pending state.  No busy q for interconenct.");
                            }
                            // Any other result drops the site from both lists.
                            lock (siteList)
                            {
                                this.siteList.Remove(site);
                            }

                            // Remove from pending site list
                            this.pendingSiteList.Remove(site);
                        }

                        // If sitelist is empty shutdown
                        if (this.siteList.Count == 0)
                        {
                            // No sites left - call over
                            if (debug[DebugLvl.TORRIRIX_CLP])
                            {
                                // Checked after every matching message, whatever its result; an
                                // empty siteList ends the call at once.
                                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Last site left the call.  Call over.");
                            }
                            this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Closed);
                        }
                    }
                }
            }

        }

        /*
         * Handle Net Call Disconnect
         */
        public void HandleXrcNetCallDisconnect(XrcSite site, XrcTcNetCallDisconnect msg)
        {
            // See if this is the target
            if (msg.Target.Type == this.unitType && msg.Target.Id == this.UnitId)
            {
                // Network has disconnected - handle
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "XRC net call disconnect from site {0}.", site.Key);
                }
                // Remove this site from site list
                lock (siteList)
                {
                    siteList.Remove(site);
                }

                // Unlike HandleXrcSiteDisconnect, this does not shut down; an empty list only sets
                // a state, and the next timer tick plays the prompts and ends the call.
                if (this.siteList.Count == 0)
                {
                    // last site.
                    if (this.IctState.Value == InterconnectState.WaitingForUserAnswer)
                    {
                        // A radio that leaves while the phone is still ringing never answered, so
                        // the call gets the radio-not-available prompt and Incomplete rather than
                        // Closed.
                        this.IctState.Value = InterconnectState.RadioDidNotAnswer;
                    }
                    else
                    {
                        this.IctState.Value = InterconnectState.LastSiteLeftCall;
                    }
                    this.OnLastSiteLeftCall();
                }
            }
        }

        /*
         * On last site left call - by default this only logs
         */
        protected virtual void OnLastSiteLeftCall()
        {
            // Derived classes may override this; HandleXrcSiteDisconnect and
            // HandleXrcNetCallDisconnect call it once the list is empty.
            if (debug[DebugLvl.TORRIRIX_CLP])
            {
                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Last site left the call.  Call over");
            }
        }

        /*
         * Check xrc site reply timeout
         */
        private void CheckXrcTimeout()
        {
            // Example: if requests go out at t=0 and no reply has come by the first tick at or
            // after 5000 ms, the radio-not-available prompt plays and the call ends with an error
            // shutdown.
            if (this.IctState.Milliseconds >= TORRIRIX_XRC_CALLSETUP_TIMEOUT_MS)
            {
                // Last site left call
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "XRC Timeout.  Call over");
                }
                this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_RADIO_NOT_AVAILABLE);
                this.Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.Error);
            }
        }

        // handle XRC response
        private void OnXrcResponse(XrcTrustedNetServer.XrcTcTrans tcTrans, XrcTrustedNetServer.XrcTcTransResult result)
        {
            // Get site
            XrcSite site = this.siteList.Find(item => ((item.SiteId == tcTrans.SiteId) && (item.NetworkId == tcTrans.NetworkId)));
            // Check for completion
            if (result != XrcTrustedNetServer.XrcTcTransResult.Waiting)
            {
                // unhook transaction handler
                tcTrans.OnTransResult -= this.OnXrcResponse;

                // Check for site valid
                if (site != null)
                {
                    // We have a valid site, see if this is revelant to this call.
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        // Reached only for a finished transaction whose site is still in siteList;
                        // a reply for a removed site only detaches the handler.
                        debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "XRC Response UnitID:{0} Result:{1} Message:{2}", this.UnitId, result.ToString(), tcTrans.ToString());
                    }
                    // A finished transaction that is not Complete removes nothing here but still
                    // reaches the empty-list check below.
                    if (result == XrcTrustedNetServer.XrcTcTransResult.Complete)
                    {
                        if (tcTrans.Received.OpCode == XrcTcMsgOpCode.NetCallResponse)
                        {
                            // Set up streaming server from the network to our radio
                            XrcTcNetCallResponse resp = tcTrans.Received as XrcTcNetCallResponse;
                            // When the op code matches but the cast fails, the site goes into
                            // pendingSiteList, where HandleXrcNetCallResponse finishes it.
                            if (resp != null)
                            {
                                // See what result code we received
                                if (resp.Result == TcCallRequestResultCode.Incall)
                                {
                                    // Good result - prepare an add target message for this site
                                    if (this.IctState.Value == InterconnectState.WaitingForXrcSiteReply)
                                    {
                                        // The derived class is notified only while sites are
                                        // awaited; a site that answers Incall after the session
                                        // has moved on is simply added as a target.
                                        this.OnXrcSiteReplyReceived();
                                    }
                                    XssAddTarget tgt = new XssAddTarget();
                                    tgt.ServerId = this.StreamingServerId;
                                    tgt.IpAddr = site.HostAddress;
                                    tgt.Port = (UInt16)resp.Port;
                                    tgt.TargetType = TorririxStreamingServerMessage.XSS_TARGET_TYPE_IPSC;
                                    if (debug[DebugLvl.TORRIRIX_CLP])
                                    {
                                        debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Sending XSS add target {0}", tgt.ToString());
                                    }
                                    // Each Incall site becomes an IPSC target at its host address
                                    // and the port in the reply; the message carries the streaming
                                    // server id, so the setup must already have succeeded.
                                    this.controller.StreamingServerSend(tgt);
                                }
                                else if (resp.Result == TcCallRequestResultCode.Pending)
                                {
                                    // Handle pending
                                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_CLP])
                                    {
                                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "The result is pending. any resource is not available.");
                                    }
                                    // OnPendingXrc puts the site in pendingSiteList and rings the
                                    // phone unless the call is already Incall.
                                    this.OnPendingXrc(site);
                                }
                                else if (resp.Result == TcCallRequestResultCode.NoPermission)
                                {
                                    // Handle NoPermission
                                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_CLP])
                                    {
                                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "User does not have permission for this call");
                                    }

                                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_CLP])
                                    {
                                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_NORM, "State111111 : {0}", this.State);
                                    }


                                    if (this.IctState.Value != InterconnectState.NoPermission)
                                    {
                                        // The site stays in siteList; the next timer tick plays
                                        // the prompts and ends the call Incomplete.
                                        this.IctState.Value = InterconnectState.NoPermission;
                                    }

                                }
                                else if (resp.Result == TcCallRequestResultCode.Error)
                                {
                                    // error result - remove site
                                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_CLP])
                                    {
                                        TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "Could not set up the session with the XRC.  Error Returnd.");
                                    }
                                    // The default OnErrorXrc removes the site, which can empty the
                                    // list and end the call below.
                                    this.OnErrorXrc(site);
                                }
                                else if (resp.Result == TcCallRequestResultCode.Invalid)
                                {
                                    // Invalid unit number
                                    if (this.debug[DebugLvl.TORRIRIX_CLP])
                                    {
                                        debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Invalide Radio: {0}", this.UnitId);
                                    }
                                    // The invalid-id prompt plays, when the SIP leg is Incall,
                                    // before the site is removed.
                                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_RADIO_ID_INVALID);
                                    lock (siteList)
                                    {
                                        this.siteList.Remove(site);
                                    }
                                }
                                else
                                {
                                    // Remove this site no resource available
                                    if (this.debug[DebugLvl.TORRIRIX_CLP])
                                    {
                                        debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Removing site {0}", site.Key);
                                    }
                                    lock (siteList)
                                    {
                                        // Any other result code drops the site from the call.
                                        this.siteList.Remove(site);
                                    }
                                }
                            }
                            else
                            {
                                // null - must be multistep transaction - place in pending
                                this.pendingSiteList.Add(site);
                            }
                        }
                        else if (tcTrans.Received.OpCode == XrcTcMsgOpCode.NetCallDisconnect)
                        {
                            // Remove site, network call disconnect received while setting up our call
                            if (this.debug[DebugLvl.TORRIRIX_CLP])
                            {
                                // A disconnect that arrives as the transaction's reply removes the
                                // site only when its target is this unit.
                                debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Removing site {0} NCD", site.Key);
                            }
                            // cast message
                            XrcTcNetCallDisconnect discRsp = tcTrans.Received as XrcTcNetCallDisconnect;
                            if (discRsp != null)
                            {
                                // Make sure target matches, then remove
                                if (discRsp.Target.Type == this.unitType && discRsp.Target.Id == this.UnitId)
                                {
                                    lock (siteList)
                                    {
                                        this.siteList.Remove(site);
                                    }
                                }
                            }
                        }
                    }

                    // Are we done if this was the last response?
                    if (this.siteList.Count == 0)
                    {
                        // No sites were available
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            // An empty list after this reply means no site is left to carry the
                            // call, so it ends with Closed.
                            debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "All sites gone from call.  Call over.");
                        }
                        // Send a shutdown message
                        this.Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.Closed);
                    }
                }
            }
        }

        /*
         * Handle error XRC response from site
         */
        protected virtual void OnErrorXrc(XrcSite site)
        {
            // The default removes the site under the list lock; an override can keep it or act
            // differently.
            lock (siteList)
            {
                this.siteList.Remove(site);
            }
        }

        /*
         * Handle pending XRC response
         */
        protected virtual void OnPendingXrc(XrcSite site)
        {
            // The site is added to pendingSiteList whether or not ringing starts.
            this.pendingSiteList.Add(site);
            if (this.IctState.Value != InterconnectState.Incall)
            {
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Ringing phone.");
                }
                // The phone hears the ring until the site's final reply or the ring timeout.
                this.IctState.Value = InterconnectState.WaitingForUserAnswer;
                // RingPhone throws for a session that is not inbound.
                this.RingPhone();
            }
        }

        /// <summary>
        /// A call from a phone (inbound private or group), before the session takes the new state:
        /// Incall asks the streaming server for the setup; Shutdown lets go of the SIP side, the
        /// ports and the streaming server, and tells the site(s) still in the call that it is
        /// over. A call to a phone does its own.
        /// </summary>
        public override TorririxSessionState State
        {
            get
            {
                return base.State;
            }

            set
            {
                // ChangeInboundState runs before base.State changes, so code inside it still reads
                // the old state; setting the same value twice runs it twice.
                if (this.sipSession is TorririxSipInboundSession)
                {
                    ChangeInboundState(value);
                }
                base.State = value;
            }
        }

        /// <summary>
        /// A call from a phone whose audio path is ready: the phone is answered, unless the prompt
        /// session whose streaming server the call took over answered it already, and the site(s)
        /// asked for the call; the XssAddTarget sent on each reply needs the streaming server id.
        /// </summary>
        protected void AnswerPhoneAndAskSites(bool isAnsweredByPrompt)
        {
            // The phone is answered on the local PCM in port before any site is asked.
            if (!isAnsweredByPrompt)
            {
                ((TorririxSipInboundSession)this.sipSession).AcceptRequest(this.AssignedPcmInUdpPort);
            }
            this.SendXrcRequest();
        }

        private void ChangeInboundState(TorririxSessionState value)
        {
            if (value == TorririxSessionState.Incall)
            {
                this.SendStreamingServerRequest();
            }
            else if (value == TorririxSessionState.Shutdown)
            {
                // The handler comes off first so that forcing the SIP session to Shutdown does not
                // call back into OnSipSessionStateChange.
                this.sipSession.OnSessionStateChange -= this.OnSipSessionStateChange;
                if (this.sipSession.State != SipSessionState.Shutdown)
                {
                    this.sipSession.State = SipSessionState.Shutdown;
                }

                // Both ports go back to TorririxPortCollection on every inbound shutdown,
                // including the 0 left by the shorter constructors.
                TorririxPortCollection.GetInstance().UnassignPcmPort(this.AssignedPcmInUdpPort);
                TorririxPortCollection.GetInstance().UnassignIpscPort(this.AssignedIpscInUdpPort);

                if (this.StreamingServerId != null)
                {
                    // Skipped when the server id is null, for example while setup is still
                    // outstanding; OnStreamingServerResponse tears down a server that is created
                    // after shutdown.
                    controller.StreamingServerSend(new XssTeardown(this.StreamingServerId));
                }

                List<XrcSite> sites;
                lock (siteList)
                {
                    // The snapshot lets the sends run outside the lock, so a slow or throwing send
                    // does not hold up handlers that remove sites.
                    sites = new List<XrcSite>(siteList);
                }
                foreach (XrcSite site in sites)
                {
                    // Each remaining site is told that the call for this unit is over.
                    XrcTcNetCallDisconnect ncd = new XrcTcNetCallDisconnect();
                    ncd.Target.Type = this.unitType;
                    ncd.Target.Id = this.UnitId;
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Sending TC Net Call Disconnect to {0}", site.Key);
                    }
                    // A site whose link is down gets nothing; the call still ends.
                    try
                    {
                        site.Send(ncd);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /*
         * Ring phone.  This is used to ring SU when there is no busy Q.
         */
        protected void RingPhone()
        {
            // Restart timer
            if (this.ringTimer.IsRunning)
            {
                // Reset stops a running timer and zeroes it, and Start then counts from zero, so
                // tones are spaced from the latest ring.
                ringTimer.Reset();
            }

            if (this.sipSession is TorririxSipInboundSession)
            {
                // The ring tone goes only towards the phone.
                this.PlayWave(TorririxStreamingServerMessage.TONE_TELEPHONE_RING, TorririxStreamingServerMessage.WAV_DIR_PHONE);
            }
            else
            {
                throw new Exception("SipSession does not support ringing!");
            }

            this.ringTimer.Start();
        }

        /*
           * Play wave 
           */
        protected void PlayWave(List<uint> waveList)
        {
            // no validation
            foreach (uint waveId in waveList)
            {
                // Each element plays through PlayWave in the phone direction, in list order.
                this.PlayWave(waveId);
            }
        }

        /*
           * Play wave (with direction) - for interconnects, direction is to the A line by default.
           */
        protected void PlayWave(uint waveId, uint waveDirection = TorririxStreamingServerMessage.WAV_DIR_PHONE)
        {
            // Validate
            if (this.StreamingServerId != null)
            {
                // Send command
                TorririxStreamingServerMessage msg;

                // Nothing is sent while there is no streaming server id. A custom prompt file on
                // disk for this wave id is played as a file; otherwise XssPlayWave is sent with
                // the same id and direction.
                if (File.Exists(customPromptFileLocations[waveId]))
                {
                    //  play wave file
                    msg = new XssPlayWaveFile();
                    (msg as XssPlayWaveFile).ServerId = this.StreamingServerId;
                    (msg as XssPlayWaveFile).WaveId = waveId;
                    (msg as XssPlayWaveFile).PlayDirection = waveDirection;
                }
                else
                {
                    // PLay standard wave file
                    msg = new XssPlayWave();
                    (msg as XssPlayWave).ServerId = this.StreamingServerId;
                    (msg as XssPlayWave).WaveId = waveId;
                    (msg as XssPlayWave).PlayDirection = waveDirection;
                }
                this.controller.StreamingServerSend(msg);
            }
        }

        public void BlockPlayWave(List<uint> waveList)
        {
            // no validation
            foreach (uint waveId in waveList)
            {
                // Each element goes through the BlockPlayWave override, so the whole list is
                // dropped unless the SIP leg is Incall.
                this.BlockPlayWave(waveId);
            }
        }

        /*
        * Shutdown the interconenct session
        */

        public void Shutdown(TorririxSessionShutdownReason reason, TorririxCallStatusDescription description)
        {

            // lockShutdown serializes concurrent callers, and the State check makes later calls
            // return without doing anything, so only the first caller's reason and description are
            // kept.
            lock (lockShutdown)
            {
                // Check state before doing teardown
                if (this.State != TorririxSessionState.Shutdown)
                {
                    // Play the wave list
                    this.BlockPlayWave(TorririxStreamingServerMessage.PROMPT_GOODBYE);

                    // Shut down sip session if needed
                    if (this.State != TorririxSessionState.Incall && this.sipSession is TorririxSip.TorririxSipInboundSession)
                    {
                        TorririxSipInboundSession inSession = (TorririxSipInboundSession)this.sipSession;
                        // A call from a phone that never reached Incall gets RejectRequest; by
                        // then the goodbye prompt above has already been dropped, because the SIP
                        // leg is not Incall.
                        inSession.RejectRequest();
                    }

                    // Unhook sipSession
                    this.sipSession.OnSessionStateChange -= this.OnSipSessionStateChange;
                    // The handler is detached first so this forced SIP shutdown does not re-enter
                    // OnSipSessionStateChange.
                    if (this.sipSession.State != SipSessionState.Shutdown)
                    {
                        this.sipSession.State = SipSessionState.Shutdown;
                    }

                    // Shutdown
                    ShutdownReason = reason;
                    ShutdownDescription = description;
                    // Reason and description are set before State so anything reacting to the
                    // change sees them; for inbound calls the setter then releases the ports,
                    // tears down the streaming server and notifies the sites.
                    State = TorririxSessionState.Shutdown;
                }
            }
        }
        /*
         * To string
         */
        public override string ToString()
        {
            // Append type, status, and url call
            StringBuilder sb = new StringBuilder();
            // Summary for logs: the base text, the streaming server id as bytes or Unset, the
            // sub-state, the site keys, the target and every port.
            sb.Append(base.ToString());
            sb.Append(" SSID:");
            sb.Append(this.StreamingServerId != null ? ByteShift.PrintByteArray(this.StreamingServerId) : "Unset");
            sb.Append(" InterconnectState:");
            sb.Append(this.IctState.Value.ToString());
            sb.Append(" Sites:");
            foreach (XrcSite site in this.siteList)
            {
                sb.Append(site.Key);
                sb.Append(" ");
            }
            sb.Append(" Target Type:");
            sb.Append(this.unitType.ToString());
            sb.Append(" Target ID:");
            sb.Append(this.UnitId);
            sb.Append(" IpscInUdp:");
            sb.Append(this.AssignedIpscInUdpPort);
            sb.Append(" IpscOutUdp:");
            sb.Append(this.AssignedIpscOutUdpPort);
            sb.Append(" Source ID:");
            sb.Append(this.AssignedSourceId);
            sb.Append(" PcmInUdp:");
            sb.Append(this.AssignedPcmInUdpPort);
            sb.Append(" PcmOutUdp:");
            sb.Append(this.AssignedPcmOutUdpPort);
            return sb.ToString();
        }

        /*
         * Properties
         */

        public int AssignedIpscInUdpPort { get => assignedIpscInUdpPort; set => assignedIpscInUdpPort = value; }
        /// <summary>
        /// Plain accessors over the fields above.
        /// </summary>
        public int AssignedSourceId { get => assignedSourceId; set => assignedSourceId = value; }
        public int AssignedPcmInUdpPort { get => assignedPcmInUdpPort; set => assignedPcmInUdpPort = value; }
        public int AssignedPcmOutUdpPort { get => assignedPcmOutUdpPort; set => assignedPcmOutUdpPort = value; }
        public int AssignedIpscOutUdpPort { get => assignedIpscOutUdpPort; set => assignedIpscOutUdpPort = value; }
        public string Line { get => line; set => line = value; }
        #region handle xrc change site message

        /// <summary>
        /// Applies only to a subscriber unit call when this unit registers at a site other than
        /// xrcSite; RadioRoamed then makes the timer play radio-not-available and end the call
        /// Incomplete.
        /// </summary>
        public virtual void HandleRegistration(XrcSite site, XrcTcSuReg msg)
        {
            if (msg.Su.Type == UnitType.Su
                && msg.Su.Id == UnitId
                && this.unitType == UnitType.Su
                && site.SiteId != xrcSite.SiteId)
            {
                if (this.debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "the call site and unit site are different.");
                }
                this.IctState.Value = InterconnectState.RadioRoamed;
            }
        }

        /// <summary>
        /// Any deregistration of this subscriber unit, from any site, marks the radio as roamed;
        /// the site argument is not checked.
        /// </summary>
        public virtual void HandleDeregistration(XrcSite site, XrcTcUnitDereg msg)
        {
            if (msg.Unit.Type == UnitType.Su
                && msg.Unit.Id == UnitId
                && this.unitType == UnitType.Su)
            {
                if (this.debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(this.sipSession.CallId, CallId, TorririxCallType.Traffic, "Radio deregistered.");
                }
                this.IctState.Value = InterconnectState.RadioRoamed;
            }
        }
        #endregion
    }
}
