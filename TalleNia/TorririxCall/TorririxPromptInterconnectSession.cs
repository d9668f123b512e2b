/*
 * Runs an interactive voice prompt on an inbound SIP call. It sets up a streaming-server session
 * for the call's audio, plays prompts, and collects DTMF digits for an optional PIN, a call type
 * (1 private, 2 group) and a target id, then hands a registered target to the controller. Setting
 * State to Incall subscribes to the SIP session and sends the setup request; an OK reply accepts
 * the SIP call and starts the greeting. After that, StateWatcher holds the dialogue step, moved by
 * key events in ProcessStreamingServerMessage and by the periodic OnSessionTimer, while
 * AudioPromptState tracks playback, and queued prompts are sent as each one runs dry. Shutdown
 * plays a goodbye, ends the SIP leg and sets State to Shutdown, whose setter frees the PCM port
 * and tears down the streaming server; a successful handoff clears those first so they are kept.
 */
namespace TalleNia.TorririxCall
{
    using System;
    using System.Collections.Generic;
    using System.Timers;
    using TorririxConfigurationLib.Logging;
    using TalleNia.TorririxPipes;
    using TalleNia.TorririxPipes.Messages;
    using TorririxConfigurationLib;
    using TalleNia.TorririxSip;
    using TalleNia.Util;
    using System.Threading;
    using System.Linq;
    /// <summary>
    /// Implements IStreamingServerUser so streaming-server events arrive through
    /// OnStreamingServerMessage; controller, CallId, UserPin, StreamingServerId and
    /// customPromptFileLocations are inherited, not declared here.
    /// </summary>
    public class TorririxPromptInterconnectSession : TorririxSession, IStreamingServerUser
    {
        private TorririxDebug debug = TorririxDebug.GetInstance();
        public SipSession sipSession = null;
        /// <summary>
        /// Set true only by an OK setup reply. While it is false PlayPrompt drops every prompt, and
        /// together with StreamingServerId it decides whether shutdown sends a teardown.
        /// </summary>
        public bool isStreamingServerCreated = false;

        /// <summary>
        /// Current step of the prompt dialogue; its Milliseconds reading is compared with the dial
        /// and PIN timeouts in OnSessionTimer and with the 50 ms threshold in ValidateTargetId.
        /// </summary>
        private readonly StateStopwatch<PromptState> StateWatcher = 
        new StateStopwatch<PromptState>(PromptState.Idle);

        /// <summary>
        /// Playback state of the prompts: Idle before the first one, Playing while one is out,
        /// Stopped after StopPrompt or when a buffer-dry event finds the queue empty.
        /// </summary>
        private readonly StateStopwatch<EnumAudioPromptState> AudioPromptState =
            new StateStopwatch<EnumAudioPromptState>(EnumAudioPromptState.Idle);


        private enum EnumCallTypes
        {
            Unset = 0,
            Private = 1,
            Group = 2
        }

        private enum EnumAudioPromptState
        {
            Idle = 0,
            Stopped = 1,
            Playing = 2
        }

        private enum PromptState
        {
            Idle = 0,
            WaitingForStreamingServerReply = 1,
            Incall = 2,
            WaitingForCallType = 3,
            WaitingForTargetId = 4,
            WaitingForPin = 5,
            ValidateTarget = 6,
            Rejected = 7,
            WaitingToShutdown = 8

        }

        /// <summary>
        /// Prompts waiting behind the one now playing, dequeued one per buffer-dry event; always
        /// locked on itself, and StopPrompt empties it.
        /// </summary>
        private Queue<uint> queuePrompt = new Queue<uint>();
        /// <summary>
        /// Digit buffer shared by PIN entry and target-id entry; locked on itself when keys are
        /// added and when TeListToNumeric parses it.
        /// </summary>
        private List<XssTelephoneEvents> telephoneEvents = new List<XssTelephoneEvents>();
        private EnumCallTypes CallTypeSelected = EnumCallTypes.Unset;
        /// <summary>
        /// -1 means no target parsed yet, or the last entry was empty or not registered.
        /// </summary>
        private int targetId = -1;
        private Object lockObjectValidateTargetId = new Object();
        private Object lockShutdown = new Object();
        /// <summary>
        /// Prompts given to RejectRequest; the next timer tick in the Rejected state plays them
        /// before shutting down.
        /// </summary>
        private uint[] promptList = null;

        private int assignedPcmInUdpPort;
        /// <summary>
        /// Port on which PCM from the phone side is received; it is sent in the setup request and
        /// in AcceptRequest, and a nonzero value is released when State becomes Shutdown.
        /// </summary>
        public int AssignedPcmInUdpPort
        {
            get { return assignedPcmInUdpPort; }
            set { assignedPcmInUdpPort = value; }
        }
        private int assignedPcmOutUdpPort;
        /// <summary>
        /// Taken from the inbound SIP session's OutMediaPort in the constructor and used as the
        /// streaming server's PCM send port.
        /// </summary>
        public int AssignedPcmOutUdpPort
        {
            get { return assignedPcmOutUdpPort; }
            set { assignedPcmOutUdpPort = value; }
        }

        /// <summary>
        /// Maps the dialed choice to the public call type; Unknown until key 1 or 2 is pressed in
        /// WaitingForCallType.
        /// </summary>
        public TorririxCallType SelectedCallType
        {
            get
            {
                switch (CallTypeSelected)
                {
                    case EnumCallTypes.Private:
                        return TorririxCallType.InboundPrivate;
                    case EnumCallTypes.Group:
                        return TorririxCallType.InboundGroup;
                    default:
                        return TorririxCallType.Unknown;
                 }
            }
        }

        /// <summary>
        /// Leaves out UserPin, so the logs that print this session never show the PIN.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("TorririxPromptInterconnectSession ");
            sb.Append(base.ToString());
            sb.Append(" Streaming Server Id:");
            sb.Append(StreamingServerId != null ? ByteShift.PrintByteArray(StreamingServerId) : "unset");
            sb.Append(" AudioPromptState:");
            sb.Append(AudioPromptState.Value);
            sb.Append(" PcmInUdp:");
            sb.Append(AssignedPcmInUdpPort);
            sb.Append(" PcmOutUdp:");
            sb.Append(AssignedPcmOutUdpPort);
            sb.Append(" Call Type Selected:");
            sb.Append(CallTypeSelected);
            sb.Append(" Target ID:");
            sb.Append(targetId);
            return sb.ToString();
        }

        const int TORRIRIX_STREAMING_SERVER_TIMEOUT_MS = 5000;
        const int PROMPT_DIAL_TIMEOUT = 5000;
        /// <summary>
        /// Used twice: as the minimum StateWatcher reading before ValidateTargetId acts, and as the
        /// sleep interval of the wait loop in Shutdown.
        /// </summary>
        const int PROMPT_START_KEY_PRESS_THRESHOLD = 50;
        /// <summary>
        /// Minimum AudioPromptState reading before a buffer-dry event is counted; multiplied by 10
        /// and by 3 it also gives Shutdown's 1500 ms wait limit for the goodbye prompt.
        /// </summary>
        const int PROMPT_STOP_RECEIVE_THRESHOLD = 50;
        /// <summary>
        /// A PIN holds at most 7 digits; the 8th non-pound key clears the buffer and forces a
        /// validation, which then fails on the empty buffer.
        /// </summary>
        const int MAX_DIGITS_PIN = 7;
        /// <summary>
        /// A target id holds at most 8 digits, so the parsed value, at most 99999999, fits in an
        /// int; the 9th key clears the buffer and sends it to validation.
        /// </summary>
        const int MAX_DIGITS_TARGET_ID = 8;
        /// <summary>
        /// The PIN step waits 15000 ms after the prompt stops, against 5000 ms for the call-type
        /// and target-id steps.
        /// </summary>
        const int PROMPT_PIN_TIMEOUT = 15000;

        /// <summary>
        /// The in port is not set here; it stays 0 unless assigned from outside, and the setter
        /// frees it on shutdown only when nonzero.
        /// </summary>
        public TorririxPromptInterconnectSession(TorririxSipInboundSession inv)
        {
            this.sipSession = inv;
            AssignedPcmOutUdpPort = inv.OutMediaPort;
        }

        public override TorririxSessionState State
        {
            get
            {
                return base.State;
            }
            set
            {
                if (debug[DebugLvl.TORRIRIX_CLP]) debug.LogClpLine(sipSession != null ? sipSession.CallId : null, CallId, TorririxCallType.Unknown, "State Change {0} to {1}", State, value);
                base.State = value;
                // Entering Incall is what starts the prompt session: the SIP state subscription
                // and the streaming-server setup request both begin here.
                if (value == TorririxSessionState.Incall)
                {
                    sipSession.OnSessionStateChange += OnSipSessionStateChange;
                    SendStreamingServerRequest();
                }
                else if (value == TorririxSessionState.Shutdown)
                {
                    // Zero means no port was assigned or the handoff in ValidateTargetId already
                    // cleared it, so nothing is released.
                    if (AssignedPcmInUdpPort != 0)
                    {
                        TorririxPortCollection.GetInstance().UnassignPcmPort(AssignedPcmInUdpPort);
                    }

                    // A teardown is sent only if setup succeeded and the id was not cleared by the
                    // handoff; a failed send is caught and logged so the shutdown still completes.
                    if (isStreamingServerCreated && StreamingServerId != null)
                    {
                        try
                        {
                            controller.StreamingServerSend(new XssTeardown(StreamingServerId));
                        }
                        catch (Exception)
                        {
                            if (debug[DebugLvl.TORRIRIX_CLP])
                                debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Shutting down streaming server id {0}", ByteShift.PrintByteArray(StreamingServerId));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to the SIP leg: reaching SIP Incall calls an empty hook, and a SIP shutdown ends
        /// this session if it is not already shut down.
        /// </summary>
        protected void OnSipSessionStateChange(SipSessionState state, SipSession sender)
        {
            if (state == SipSessionState.Incall)
            {
                OnSipSessionSetupSuccessful();
            }
            else if (state == SipSessionState.Shutdown && State != TorririxSessionState.Shutdown)
            {
                // Shutdown unsubscribes from the SIP events before setting the SIP state to
                // Shutdown, so this handler is not entered again by its own shutdown.
                Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.UNKNOWN_CAUSE);
            }
        }

        protected void OnSipSessionSetupSuccessful()
        {
        }

        /// <summary>
        /// Runs on each session timer tick and does nothing unless the session State is Incall, so
        /// it stops acting once the session is shut down.
        /// </summary>
        protected override void OnSessionTimer(object sender, ElapsedEventArgs args)
        {
            if (State != TorririxSessionState.Incall)
            {
                return;
            }

            switch (StateWatcher.Value)
            {
                case PromptState.Incall:
                    // The Incall prompt step is set just before the handoff; a session still in it
                    // after the configured MaxCallTimeMs is ended with a timeout.
                    if (StateWatcher.Milliseconds >= TorririxConfiguration.GetInstance().MaxCallTimeMs)
                    {
                        Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.PROMPT_SESSION_TIMEOUT);
                    }
                    break;
                case PromptState.WaitingForStreamingServerReply:
                    CheckStreamingServerTimeout();
                    break;
                case PromptState.WaitingForCallType:
                    if (debug[DebugLvl.TORRIRIX_CLP])
                        debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "AudioPromptState.Value : " + AudioPromptState.Value);

                    // The call-type timeout starts only once the prompts have stopped, so a caller
                    // is never timed out while prompts are still playing.
                    if ((AudioPromptState.Value == EnumAudioPromptState.Stopped) && (AudioPromptState.Milliseconds >= PROMPT_DIAL_TIMEOUT))
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                            debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "{0} Prompt Dial Timeout.  Ending Session.", ToString());
                        Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.PROMPT_SESSION_TIMEOUT);
                    }
                    break;
                case PromptState.WaitingForTargetId:
                    // No pound is needed: once both readings reach 5000 ms, e.g. the caller dials
                    // 1, 2, 3 and waits, the digits go to validation just as a pound key would
                    // send them.
                    if (AudioPromptState.Value == EnumAudioPromptState.Stopped && AudioPromptState.Milliseconds >= PROMPT_DIAL_TIMEOUT
                        && StateWatcher.Milliseconds >= PROMPT_DIAL_TIMEOUT)
                    {
                        StateWatcher.Value = PromptState.ValidateTarget;
                    }
                    break;
                case PromptState.WaitingToShutdown:
                    break;
                // Key presses only set ValidateTarget; the actual check runs here, on the next
                // tick after they do.
                case PromptState.ValidateTarget:
                    ValidateTargetId();
                    break;
                case PromptState.Rejected:
                    // Each prompt from RejectRequest is played with BlockPlayWave before the
                    // session ends with a normal shutdown.
                    if (promptList != null)
                    {
                        for (int i = 0; i < promptList.Length; i++)
                        {
                            BlockPlayWave(promptList[i]);
                        }
                    }
                    Shutdown(TorririxSessionShutdownReason.NormalShutdown, TorririxCallStatusDescription.UNKNOWN_CAUSE);
                    break;
                case PromptState.WaitingForPin:
                    // PIN entry times out 15000 ms after the prompts stop; a failed PIN only
                    // replays prompts, so this timeout is what ends repeated failures.
                    if (AudioPromptState.Value == EnumAudioPromptState.Stopped && AudioPromptState.Milliseconds >= PROMPT_PIN_TIMEOUT)
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                            debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "{0} PIN Dial Timeout.  Ending Session.", ToString());
                        Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.PROMPT_SESSION_TIMEOUT);
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks the dialed target and either hands the session to the controller or sends the
        /// caller back to enter another id.
        /// </summary>
        private void ValidateTargetId()
        {
            //this lock can get hit multiple times in a short period of time by the phone.
            //only allow one entry at a time so things don't get crazy. . . . . . .
            lock (lockObjectValidateTargetId)
            {
                // Acts only in ValidateTarget once StateWatcher reads at least 50 ms; any other
                // call is logged and ignored.
                if (StateWatcher.Value == PromptState.ValidateTarget 
                    && StateWatcher.Milliseconds >= PROMPT_START_KEY_PRESS_THRESHOLD)
                {
                    if (debug[DebugLvl.TORRIRIX_CLP])
                        debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "StateWatcher.Milliseconds11111 : {0}", StateWatcher.Milliseconds);

                    // IsTargetIdValid parses and clears the digit buffer, so both branches start
                    // the next entry with an empty buffer.
                    if (IsTargetIdValid()) 
                    {
                        // Moving to Incall first means that, after the handoff, the only way for
                        // the state to differ is a RejectRequest made during it.
                        StateWatcher.Value = PromptState.Incall;
                        if (debug[DebugLvl.TORRIRIX_CLP])
                            debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "Valid Id Entered for Prompt Session.  Prompt session will attempt to convert and shutdown. {0}", ToString());
                        HandleCallRequest();
                        // HandleCallRequest can call back into RejectRequest, which sets the state
                        // to Rejected: the next timer tick then plays its prompts and shuts the
                        // session down. Any other state means the controller took the call, so this
                        // session lets go of its resources without tearing them down.
                        if (StateWatcher.Value != PromptState.Rejected)
                        {
                            // These fields are cleared before State is set to Shutdown, so the
                            // setter finds no port to release and no server to tear down.
                            isStreamingServerCreated = false;
                            StreamingServerId = null;
                            sipSession.OnSessionStateChange -= OnSipSessionStateChange;
                            AssignedPcmInUdpPort = 0;
                            State = TorririxSessionState.Shutdown;

                        }
                    }
                    else
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                            debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "Invalid Id Entered for Prompt Session. {0}", ToString());
                        // Returning to WaitingForTargetId lets the caller dial again; the
                        // invalid-id prompt interrupts whatever plays and the tone is queued after
                        // it.
                        targetId = -1;
                        StateWatcher.Value = PromptState.WaitingForTargetId;
                        //NP-2422 once user dialed invalid target ID, play the invalid number or radio id prompt
                        if (CallTypeSelected == EnumCallTypes.Group)
                            PlayPrompt(TorririxStreamingServerMessage.PROMPT_INVALID_NUMBER, false);
                        else if (CallTypeSelected == EnumCallTypes.Private)
                            PlayPrompt(TorririxStreamingServerMessage.PROMPT_RADIO_ID_INVALID, false);
                        PlayPrompt(TorririxStreamingServerMessage.TONE_440_HZ_250_MS, true);
                        
                    }
                }
                else
                {
                    if (debug[DebugLvl.TORRIRIX_CLP])
                        debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "ingnore due to THRESHOLD");

                }
            }
        }

        /// <summary>
        /// A valid PIN moves on to the call-type prompts; an invalid one resets UserPin and the
        /// buffer and keeps the caller in PIN entry, with no attempt count kept in this class.
        /// </summary>
        private void ValidatePin()
        {
            if (IsPinValid())
            {
                StateWatcher.Value = PromptState.WaitingForCallType;
                PlayPrompt(TorririxStreamingServerMessage.PROMPT_ENTER_CALL_TYPE, false);
                PlayPrompt(TorririxStreamingServerMessage.PROMPT_ENTER_CALL_TYPE_DETAILS, true);
                if (debug[DebugLvl.TORRIRIX_CLP]) debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "Valid PIN entered. {0}", ToString());
            }
            else
            {
                UserPin = -1;
                telephoneEvents.Clear();
                StateWatcher.Value = PromptState.WaitingForPin;
                //once user dialed invalid PIN, play the invalid PIN prompt and the error tone
                PlayPrompt(TorririxStreamingServerMessage.PROMPT_INVALID_PIN, false);
                PlayPrompt(TorririxStreamingServerMessage.TONE_440_HZ_250_MS, true);
                if (debug[DebugLvl.TORRIRIX_CLP]) debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "Invalid PIN entered. {0}", ToString());
            }

        }

        /// <summary>
        /// Builds a decimal number from the buffered keys, most significant first: keys 4, 0, 2
        /// give ((0*10+4)*10+0)*10+2 = 402.
        /// </summary>
        private int TeListToNumeric(bool clearTeList = false)
        {
            int valueEntered = -1;
            //attempt to gather up the number target
            lock (telephoneEvents)
            {
                try
                {
                    // An empty buffer leaves -1, which IsPinValid and IsTargetIdValid both treat
                    // as no entry.
                    if (telephoneEvents.Count > 0)
                    {
                        valueEntered = 0;
                        foreach (XssTelephoneEvents te in telephoneEvents)
                        {
                            valueEntered = (valueEntered * 10) + TorririxConfigurationLib.TelephoneEventUtil.TeDtmfToNumeric(te);
                        }
                        // While the PIN is being entered the value is logged as **** so the PIN
                        // stays out of the logs.
                        if (debug[DebugLvl.TORRIRIX_CLP])
                            debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "value. {0}", StateWatcher.Value == PromptState.WaitingForPin ? (object)"****" : valueEntered);

                    }
                }
                catch (Exception)
                {
                    if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_ERR]) TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Invalid PIN entered. {0}", ToString());
                }
                finally
                {
                    // Clearing in finally empties the buffer even when a key conversion throws, so
                    // a bad entry does not spill into the next one.
                    if (clearTeList)
                    {
                        telephoneEvents.Clear();
                    }
                }
                if (debug[DebugLvl.TORRIRIX_CLP])
                    debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "TE list parsed as {0}", StateWatcher.Value == PromptState.WaitingForPin ? (object)"****" : valueEntered);
            }
            return valueEntered;
        }

        /// <summary>
        /// Stores the parsed PIN in UserPin, clearing the buffer, and accepts it only if some entry
        /// in the configured PIN access list has that Pin.
        /// </summary>
        private bool IsPinValid()
        {
            bool isValidPin;

            if ((UserPin = TeListToNumeric(true)) == -1) 
            {
                return false;
            }

            // The configured list object is used as the lock, so the search runs while no other
            // code holding that lock can change the list.
            lock(TorririxConfiguration.GetInstance().PinAccessList){
                isValidPin = (TorririxConfiguration.GetInstance().PinAccessList.Find((x) => x.Pin == UserPin) != null);
            }

            return isValidPin;
        }

        /// <summary>
        /// Stores the parsed value in targetId, which TargetId exposes, and accepts it only if the
        /// controller reports that unit as registered.
        /// </summary>
        private bool IsTargetIdValid()
        {
            bool isValidId = false;

            if ((targetId = TeListToNumeric(true)) == -1)
                return isValidId;
            

            // The unit type follows the dialed call type: private checks a subscriber unit, group
            // checks a group.
            if (controller.IsRegistered(CallTypeToUnitType(CallTypeSelected), targetId)) 
            {
                isValidId = true;
            }

            return isValidId;
        }

        /// <summary>
        /// Hands the session to the controller for the chosen call type; the controller may call
        /// RejectRequest on this session before returning.
        /// </summary>
        private void HandleCallRequest()
        {
            switch (CallTypeSelected)
            {
                case EnumCallTypes.Private:
                    HandlePrivateCallRequest();
                    break;
                case EnumCallTypes.Group:
                    HandleGroupCallRequest();
                    break;
                default:
                    throw new Exception("Call request not supported!");
            }
           
        }

        private void HandleGroupCallRequest()
        {
            controller.HandleInboundGroupCallRequest(this);
        }

        private void HandlePrivateCallRequest()
        {
            controller.HandleInboundPrivateCallRequest(this);
        }

        /// <summary>
        /// Opens a streaming-server transaction and sends the prompt-interconnect setup request;
        /// the reply arrives in OnStreamingServerResponse.
        /// </summary>
        protected void SendStreamingServerRequest()
        {
            TorririxNamedPipeServer.TorririxNpsTransaction streamingServerTransaction = controller.GetStreamingServerTransaction();
            // The handler is attached before Send so a fast reply cannot be missed.
            streamingServerTransaction.OnStateChange += OnStreamingServerResponse;
            XssSetupRequest request = GetStreamingServerSetupRequest();            
            // The state is set before Send, so the timer's 5000 ms reply timeout counts from this
            // point.
            StateWatcher.Value = PromptState.WaitingForStreamingServerReply;
            if (debug[DebugLvl.TORRIRIX_CLP])
                debug.LogClpLine(sipSession != null ? sipSession.CallId : null, CallId, TorririxCallType.Unknown, "Sending Streaming Server Request for Call Setup {0}", request.ToString());
            streamingServerTransaction.Send(request);
        }

        /// <summary>
        /// Handles the setup reply once: only Done with an XssSetupPcmToIpscResp whose Result is OK
        /// stores the server id and continues the call.
        /// </summary>
        private void OnStreamingServerResponse(TorririxNamedPipeServer.TransactionState state, TorririxNamedPipeServer.TorririxNpsTransaction sender)
        {
            bool success = false;
            // Detached first, so this handler runs only once for the transaction.
            sender.OnStateChange -= OnStreamingServerResponse;
            switch (state)
            {
                case TorririxNamedPipeServer.TransactionState.Done:
                    if (sender.Received.OpCode == XssSetupPcmToIpscResp.OP_CODE)
                    {
                        XssSetupPcmToIpscResp response = sender.Received as XssSetupPcmToIpscResp;
                        if (response != null)
                        {
                            if (response.Result == XssSetupPcmToIpscResp.SESSION_RESPONSE_OK)
                            {
                                StreamingServerId = response.ServerId;
                                success = isStreamingServerCreated = true;
                                if (debug[DebugLvl.TORRIRIX_CLP])
                                    debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Streaming Server successfully setup {0}", ToString());
                            }
                            else
                            {
                                if (debug[DebugLvl.TORRIRIX_CLP])
                                    debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Streaming Server Denied setup! {0}", ToString());
                                Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.UNKNOWN_CAUSE);                                
                            }
                        }
                    }
                    break;
                case TorririxNamedPipeServer.TransactionState.Timeout:
                    if (debug[DebugLvl.TORRIRIX_CLP])
                        debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Streaming Server Timedout! {0}", ToString());
                    Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.UNKNOWN_CAUSE);
                    break;
            }
            // Every other outcome, including a wrong opcode or a failed cast, ends the session;
            // Shutdown's state check keeps a repeated call from acting twice.
            if (success)
            {
                OnStreamingServerSetupSuccessful();
            }
            else
            {
                Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.UNKNOWN_CAUSE);
            }
        }

        /// <summary>
        /// Ends the session if no setup reply has come within 5000 ms; called from the timer while
        /// waiting for the reply.
        /// </summary>
        private void CheckStreamingServerTimeout()
        {
            if (StateWatcher.Milliseconds >= TORRIRIX_STREAMING_SERVER_TIMEOUT_MS)
            {
                if (debug[DebugLvl.TORRIRIX_CLP])
                    debug.LogClpLine(sipSession != null ? sipSession.CallId : "Unknown", CallId, TorririxCallType.Unknown, "XIG: Shutting down due to TORRIRIX_STREAMING_SERVER_TIMEOUT_MS");
                Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.UNKNOWN_CAUSE);
            }
        }

        #region IStreamingServerUser Members

        /// <summary>
        /// Entry point for streaming-server messages routed to this session.
        /// </summary>
        public void OnStreamingServerMessage(TorririxStreamingServerMessage msg)
        {
            ProcessStreamingServerMessage(msg);
        }

        #endregion
        /// <summary>
        /// Asks the streaming server to receive PCM on the assigned in port and send PCM to the SIP
        /// session's host at the out port.
        /// </summary>
        protected XssSetupRequest GetStreamingServerSetupRequest()
        {
            return new XssSetupPromptInterconnect()
            {
                PcmReceivePort = this.AssignedPcmInUdpPort,
                PcmSendHost = sipSession.Host,
                PcmSendPort = this.AssignedPcmOutUdpPort
            };
        }

        /// <summary>
        /// Accepts the SIP call on the in port, then starts the prompts: the greeting interrupts
        /// anything playing and the next prompts queue behind it.
        /// </summary>
        protected void OnStreamingServerSetupSuccessful()
        {
            if (debug[DebugLvl.TORRIRIX_CLP])
                debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Sending ACCEPT to SIP side.");
            if (sipSession != null)
            {
                ((TorririxSipInboundSession)sipSession).AcceptRequest(AssignedPcmInUdpPort);
                PlayPrompt(TorririxStreamingServerMessage.PROMPT_GREETING, false);
                // With RequirePin the caller enters a PIN first; otherwise the dialogue goes
                // straight to the call-type choice.
                if (TorririxConfiguration.GetInstance().RequirePin)
                {
                    StateWatcher.Value = PromptState.WaitingForPin;
                    PlayPrompt(TorririxStreamingServerMessage.PROMPT_ENTER_PIN, true);
                }
                else
                {
                    StateWatcher.Value = PromptState.WaitingForCallType;
                    PlayPrompt(TorririxStreamingServerMessage.PROMPT_ENTER_CALL_TYPE, true);
                    PlayPrompt(TorririxStreamingServerMessage.PROMPT_ENTER_CALL_TYPE_DETAILS, true);
                }
            }
            else
            {
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "The world just exploded.  Tried to send Accept to the sip and it was null!", ToString());
                    Shutdown(TorririxSessionShutdownReason.ErrorShutdown, TorririxCallStatusDescription.UNKNOWN_CAUSE);
                }
            }
        }
        

        /// <summary>
        /// Plays now unless a prompt is already playing: then it queues when queuePlayback is true
        /// and otherwise cuts the current one off. For example, greeting(false) then
        /// enter-PIN(true) plays the greeting and queues the PIN prompt until the greeting runs
        /// dry.
        /// </summary>
        private void PlayPrompt(uint promptId, bool queuePlayback = false)
        {
            // Prompts are dropped without a streaming server, so AudioPromptState stays unchanged.
            if (isStreamingServerCreated)
            {
                bool sendPromptNow = true;
                if (AudioPromptState == EnumAudioPromptState.Playing)
                {
                    if (queuePlayback)
                    {
                        lock (queuePrompt)
                        {
                            queuePrompt.Enqueue(promptId);
                        }
                        sendPromptNow = false;
                    }
                    else
                    {
                        // StopPrompt also empties the queue, so a prompt that is not queued
                        // replaces everything pending.
                        StopPrompt();
                    }
                }
                if (sendPromptNow)
                {
                    AudioPromptState.Value = EnumAudioPromptState.Playing;
                    SendPromptToStreamingServer(promptId);
                }
            }
        }

        /// <summary>
        /// Sends a custom wave file when one exists at the location stored for this prompt id, and
        /// otherwise the built-in prompt by id; both play toward the phone.
        /// </summary>
        private void SendPromptToStreamingServer(uint promptId)
        {
            if (System.IO.File.Exists(customPromptFileLocations[promptId]))
            {
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_CLP])
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "Sending custom prompt file {0}", promptId);
                XssPlayWaveFile xpw = new XssPlayWaveFile(promptId);
                xpw.ServerId = StreamingServerId;
                xpw.PlayDirection = XssPlayWaveFile.WAV_DIR_PHONE;
                TorririxNamedPipeServer.GetInstance().Send(xpw);
            }
            else
            {
                if (debug[DebugLvl.TORRIRIX_CLP])
                    debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Sending prompt ID: {0}", promptId);
                XssPlayWave xpw = new XssPlayWave(promptId);
                xpw.ServerId = StreamingServerId;
                xpw.PlayDirection = XssPlayWave.WAV_DIR_PHONE;
                TorririxNamedPipeServer.GetInstance().Send(xpw);
            }
        }

        /// <summary>
        /// Empties the queue every time, but sends a stop to the streaming server and marks
        /// playback Stopped only when a prompt is playing.
        /// </summary>
        private void StopPrompt()
        {
            lock (queuePrompt)
            {
                queuePrompt.Clear();
            }
            if (AudioPromptState.Value == EnumAudioPromptState.Playing)
            {
                if (debug[DebugLvl.TORRIRIX_CLP])
                    debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Stopping Prompts.");

                XssStopWave sw = new XssStopWave();
                sw.ServerId = StreamingServerId;
                sw.PlayDirection = XssStopWave.WAV_DIR_PHONE;
                controller.GetStreamingServerTransaction().Send(sw);
                AudioPromptState.Value = EnumAudioPromptState.Stopped;
            }
        }

        /// <summary>
        /// Handles streaming-server events for this session: buffer-dry events advance the prompt
        /// queue, and completed key presses drive the dialogue.
        /// </summary>
        private void ProcessStreamingServerMessage(TorririxStreamingServerMessage msg)
        {
            if (msg.OpCode == XssEvent.OP_CODE)
            {
                XssEvent evt = msg as XssEvent;
                if (evt != null)
                {
                    // Events carrying another server id belong to a different session and are
                    // ignored.
                    if (!evt.ServerId.SequenceEqual(StreamingServerId))
                    {
                        return;
                    }

                    if (evt is XssSendBufferDry)
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                            debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Audio done playing back.");
                        // A dry event before AudioPromptState reads 50 ms is ignored; otherwise
                        // the next queued prompt is sent, or playback becomes Stopped when the
                        // queue is empty.
                        if (AudioPromptState.Value == EnumAudioPromptState.Playing && AudioPromptState.Milliseconds >= PROMPT_STOP_RECEIVE_THRESHOLD)
                        {
                            uint queuedPromptId = 0;
                            lock (queuePrompt)
                            {
                                if (queuePrompt.Count > 0)
                                {
                                    queuedPromptId = queuePrompt.Dequeue();
                                }
                                else
                                {
                                    AudioPromptState.Value = EnumAudioPromptState.Stopped;
                                }
                            }

                            // Still Playing here only when a prompt was dequeued above, so
                            // queuedPromptId always holds a real id at this point.
                            if (AudioPromptState.Value == EnumAudioPromptState.Playing)
                            {
                                SendPromptToStreamingServer(queuedPromptId);
                            }
                        }
                    }
                    else if (evt is XssPhoneDtmfEvent && ((XssPhoneDtmfEvent)evt).End)
                    {
                        // A key is reported when pressed and again when released; it counts once,
                        // at its release. Any keypress cuts off the current prompt and throws
                        // away the queued ones, so the caller can dial over the prompts.
                        StopPrompt();
                        XssPhoneDtmfEvent dtmfEvent = (XssPhoneDtmfEvent)evt; 
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Key Pressed: {0}", StateWatcher.Value == PromptState.WaitingForPin ? "*" : dtmfEvent.TelephoneEvent.ToString());
                        }

                        // In any state not listed here the key only stops the prompts.
                        switch (StateWatcher.Value)
                        {
                            case PromptState.WaitingForPin:
                                // Pound submits the PIN digits collected so far.
                                if (dtmfEvent.TelephoneEvent == XssTelephoneEvents.TE_POUND)
                                {
                                    ValidatePin();
                                }
                                else
                                {
                                    bool pinAttemptsMaxedOut = false;
                                    StateWatcher.Value = PromptState.WaitingForPin;
                                    lock (telephoneEvents)
                                    {
                                        // Up to 7 digits are kept; a further key clears them and
                                        // forces a validation that fails.
                                        if (telephoneEvents.Count < MAX_DIGITS_PIN)
                                        {
                                            telephoneEvents.Add(dtmfEvent.TelephoneEvent);
                                        }
                                        else
                                        {
                                            pinAttemptsMaxedOut = true;
                                            telephoneEvents.Clear();
                                        }

                                    }

                                    if (pinAttemptsMaxedOut)
                                    {
                                        ValidatePin();
                                    }
                                }
                                break;
                            case PromptState.WaitingForCallType:
                                // Only 1 (private) and 2 (group) are accepted; any other key
                                // replays the choice with an error tone and leaves the state
                                // unchanged.
                                if (dtmfEvent.TelephoneEvent == XssTelephoneEvents.TE_1)
                                {
                                    CallTypeSelected = EnumCallTypes.Private;
                                    StateWatcher.Value = PromptState.WaitingForTargetId;
                                    PlayPrompt(TorririxStreamingServerMessage.PROMPT_ENTER_RADIO_ID, false);
                                }
                                else if (dtmfEvent.TelephoneEvent == XssTelephoneEvents.TE_2)
                                {
                                    CallTypeSelected = EnumCallTypes.Group;
                                    StateWatcher.Value = PromptState.WaitingForTargetId;
                                    PlayPrompt(TorririxStreamingServerMessage.PROMPT_ENTER_NUMBER, false);
                                }
                                else // invalid call type
                                {
                                    PlayPrompt(TorririxStreamingServerMessage.PROMPT_PLEASE_TRY_AGAIN, false);
                                    PlayPrompt(TorririxStreamingServerMessage.TONE_440_HZ_250_MS, true);
                                }
                                break;
                            case PromptState.WaitingForTargetId:
                                bool targetIdAttemptMaxedOut = false;
                                // Pound submits the target digits; the next timer tick validates
                                // them.
                                if (dtmfEvent.TelephoneEvent == XssTelephoneEvents.TE_POUND)
                                {
                                    StateWatcher.Value = PromptState.ValidateTarget;
                                }
                                else
                                {
                                    StateWatcher.Value = PromptState.WaitingForTargetId;
                                    lock (telephoneEvents)
                                    {
                                        // Up to 8 digits are kept; a 9th key clears the buffer, so
                                        // the validation then fails and the caller is told.
                                        if (telephoneEvents.Count < MAX_DIGITS_TARGET_ID)
                                            telephoneEvents.Add(dtmfEvent.TelephoneEvent);
                                        else
                                        {
                                            targetIdAttemptMaxedOut = true;
                                            telephoneEvents.Clear();
                                        }
                                    }

                                    if (targetIdAttemptMaxedOut)
                                    {
                                        //it will validate them and let them know they aren't valid
                                        StateWatcher.Value = PromptState.ValidateTarget;
                                    }
                                }
                                break;
                        }
                    }


                }
            }

        }

        /// <summary>
        /// Ends the session once: plays a goodbye, rejects an unanswered SIP request, ends the SIP
        /// leg, and sets State to Shutdown, whose setter frees the PCM port and tears down the
        /// streaming server.
        /// </summary>
        public void Shutdown(TorririxSessionShutdownReason reason, TorririxCallStatusDescription description)
        {
            // The lock and the state check make concurrent or repeated calls act only once; later
            // calls return without doing anything.
            lock (lockShutdown)
            {
                if (State != TorririxSessionState.Shutdown)
                {
                    if (debug[DebugLvl.TORRIRIX_CLP])
                        debug.LogClpLine(sipSession != null ? sipSession.CallId : "unknown", CallId, TorririxCallType.Unknown, "Shutting down session {0}", ToString());
                    // The goodbye interrupts any prompt and clears the queue, so it is the last
                    // prompt the caller hears.
                    PlayPrompt(TorririxStreamingServerMessage.PROMPT_GOODBYE, false);
                    DateTime startTime = DateTime.UtcNow;
                    // Polls every 50 ms until the goodbye has stopped or 50*10*3 = 1500 ms have
                    // passed, then continues either way.
                    while (AudioPromptState.Value != EnumAudioPromptState.Stopped && (DateTime.UtcNow - startTime).TotalMilliseconds < (PROMPT_STOP_RECEIVE_THRESHOLD * 10 * 3))
                    {
                        Thread.Sleep(PROMPT_START_KEY_PRESS_THRESHOLD);
                    }

                    // A session that never reached Incall rejects the pending inbound SIP request
                    // instead of only hanging up.
                    if (State != TorririxSessionState.Incall && sipSession is TorririxSipInboundSession)
                    {
                        TorririxSipInboundSession s = (TorririxSipInboundSession)sipSession;
                        s.RejectRequest();
                    }
                    // Detached before the SIP state change so OnSipSessionStateChange does not
                    // call Shutdown again.
                    sipSession.OnSessionStateChange -= OnSipSessionStateChange;
                    if (!(sipSession.State == SipSessionState.Shutdown))
                    {
                        sipSession.State = SipSessionState.Shutdown;//send BYE to Gateway
                    }
                    State = TorririxSessionState.Shutdown;
                    ShutdownReason = reason;
                    ShutdownDescription = description;
                }
            }
        }

        /// <summary>
        /// Unset falls back to the subscriber-unit type, the same as a private call.
        /// </summary>
        private TorririxConfigurationLib.UnitType CallTypeToUnitType(EnumCallTypes callType)
        {
            switch(callType)
            {
                case EnumCallTypes.Private:
                    return TorririxConfigurationLib.UnitType.Su;
                case EnumCallTypes.Group:
                    return TorririxConfigurationLib.UnitType.Group;
                default:
                    return TorririxConfigurationLib.UnitType.Su;

            }
        }

        /// <summary>
        /// The last parsed target id, or -1 when none was parsed or the entry was empty.
        /// </summary>
        public int TargetId
        {
            get
            {
                return targetId;
            }
        }

        /// <summary>
        /// Rejects with the goodbye prompt only.
        /// </summary>
        public void RejectRequest()
        {
            RejectRequest(new uint[] { TorririxStreamingServerMessage.PROMPT_GOODBYE });
        }

        /// <summary>
        /// Only records the prompts and sets Rejected; the next timer tick plays them and shuts the
        /// session down, and ValidateTargetId reads Rejected to skip the handoff cleanup.
        /// </summary>
        public void RejectRequest(params uint[] promptList)
        {
            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_CLP])
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_CLP, "Rejecting Call Request with prompts:{0}", promptList);
            this.promptList = promptList;
            StateWatcher.Value = PromptState.Rejected;
        }
    }
}
