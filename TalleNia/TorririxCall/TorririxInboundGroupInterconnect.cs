using System.Collections.Generic;
using TalleNia.TorririxPipes.Messages;
using TalleNia.TorririxSip;
using TalleNia.Util;
using TalleNia.Xrc.Site;
using TorririxConfigurationLib;

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// A phone calling a talk group, straight through its SIP contact or handed over by a prompt
    /// session: the streaming server is set up, the phone is answered (unless the prompt session
    /// did) and every site the group is registered at is asked for the call.
    /// </summary>
    public class TorririxInboundGroupInterconnect : TorririxInterconnectSession
    {
        /// <summary>
        /// The prompt session's streaming server, which this call takes over; null for a direct
        /// call. Read here: the prompt session clears its own once the controller has taken the
        /// call.
        /// </summary>
        private readonly byte[] promptStreamingServerId;

        public TorririxInboundGroupInterconnect(TorririxPromptInterconnectSession req, int sourceId, List<XrcSite> sites, int pcmInUdpPort)
            : base((TorririxSipInboundSession)req.sipSession, sourceId, UnitType.Group, sites, pcmInUdpPort, 0)
        {
            this.promptStreamingServerId = req.StreamingServerId;
        }

        public TorririxInboundGroupInterconnect(TorririxSipInboundSession inv, int sourceId, List<XrcSite> sites)
            : base(inv, sourceId, UnitType.Group, sites)
        {
        }

        /// <summary>
        /// The streaming server keys and unkeys the group on the phone's keys itself (key mode and
        /// buttons in the setup) and limits the call time: nothing for the session to do.
        /// </summary>
        protected override void ProcessStreamingServerMessage(TorririxStreamingServerMessage msg)
        {
        }

        protected override XssSetupRequest GetStreamingServerSetupRequest()
        {
            TorririxConfiguration cfg = TorririxConfiguration.GetInstance();
            if (promptStreamingServerId != null)
            {
                return new XssPromptToInterconnectGroupCall()
                {
                    SessionId = promptStreamingServerId,
                    EncodeSrcId = (uint)this.AssignedSourceId,
                    EncodeTgtId = (uint)this.UnitId,
                    IpscReceivePort = (ushort)this.AssignedIpscInUdpPort,
                    MaxKeyTimeMs = cfg.MaxKeyupTimeMs,
                    MaxCallTimeMs = cfg.MaxCallTimeMs,
                    KeyMode = cfg.GroupKeyMode,
                    KeyButton = (uint)cfg.GroupKeyButton,
                    UnkeyButton = (uint)cfg.GroupUnkeyButton,
                    VoxSensitivity = (uint)cfg.VoxSensitivity,
                    VoxKeyDecayMs = (uint)cfg.VoxDecayMs
                };
            }
            return new XssSetupGroupInterconnect()
            {
                EncodeSrcId = (uint)this.AssignedSourceId,
                EncodeTgtId = (uint)this.UnitId,
                PcmReceivePort = (ushort)this.AssignedPcmInUdpPort,
                IpscReceivePort = (ushort)this.AssignedIpscInUdpPort,
                MaxKeyTimeMs = cfg.MaxKeyupTimeMs,
                MaxCallTimeMs = cfg.MaxCallTimeMs,
                KeyMode = cfg.GroupKeyMode,
                KeyButton = (uint)cfg.GroupKeyButton,
                UnkeyButton = (uint)cfg.GroupUnkeyButton,
                VoxSensitivity = (uint)cfg.VoxSensitivity,
                VoxKeyDecayMs = (uint)cfg.VoxDecayMs
            };
        }

        protected override void OnStreamingServerSetupSuccessful()
        {
            AnswerPhoneAndAskSites(promptStreamingServerId != null);
        }

        /// <summary>
        /// The first site is in the call.
        /// </summary>
        protected override void OnXrcSiteReplyReceived()
        {
            IctState.Value = InterconnectState.Incall;
        }

        /// <summary>
        /// The phone took the call: the group setup has no phone address, so the streaming server
        /// gets it as a PCM target.
        /// </summary>
        protected override void OnSipSessionSetupSuccessful()
        {
            if (StreamingServerId != null)
            {
                XssAddTarget msg = new XssAddTarget();
                msg.ServerId = StreamingServerId;
                msg.IpAddr = sipSession.Host;
                msg.Port = (ushort)this.AssignedPcmOutUdpPort;
                msg.TargetType = TorririxStreamingServerMessage.XSS_TARGET_TYPE_PCM;

                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(sipSession.CallId, this.CallId, TorririxCallType.InboundGroup, "Sip Setup Successful.  Sending Streaming Server pcm target: {0}", msg.ToString());
                }

                controller.StreamingServerSend(msg);
            }
        }
    }
}
