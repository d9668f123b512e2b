using TalleNia.TorririxPipes.Messages;
using TalleNia.TorririxSip;
using TalleNia.Xrc.Site;
using TorririxConfigurationLib;

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// A phone calling a radio, straight through its SIP contact or handed over by a prompt
    /// session: the streaming server is set up, the phone is answered (unless the prompt session
    /// did) and the radio's site is asked for the call.
    /// </summary>
    public class TorririxInboundPrivateInterconnect : TorririxPrivateInterconnectSession
    {
        /// <summary>
        /// The prompt session's streaming server, which this call takes over; null for a direct
        /// call. Read here: the prompt session clears its own once the controller has taken the
        /// call.
        /// </summary>
        private readonly byte[] promptStreamingServerId;

        public TorririxInboundPrivateInterconnect(TorririxPromptInterconnectSession req, int sourceId, XrcSite site)
            : this((TorririxSipInboundSession)req.sipSession, sourceId, site)
        {
            this.promptStreamingServerId = req.StreamingServerId;
            TorririxPortCollection.GetInstance().ReassignPcmPort(req, this);
        }

        public TorririxInboundPrivateInterconnect(TorririxSipInboundSession inv, int sourceId, XrcSite site)
            : base(inv, sourceId, UnitType.Su, site)
        {
            this.xrcSite = site;
        }

        protected override XssSetupRequest GetStreamingServerSetupRequest()
        {
            if (promptStreamingServerId != null)
            {
                return new XssPromptToInterconnectPrivateCall()
                {
                    SessionId = promptStreamingServerId,
                    EncodeSrcId = this.AssignedSourceId,
                    EncodeTgtId = this.UnitId,
                    IpscReceivePort = this.AssignedIpscInUdpPort,
                    IpscSendHost = this.xrcSite.HostAddress,
                    IpscSendPort = this.AssignedIpscOutUdpPort
                };
            }
            return new XssSetupPrivateInterconnect()
            {
                EncodeSrcId = this.AssignedSourceId,
                EncodeTgtId = this.UnitId,
                IpscReceivePort = this.AssignedIpscInUdpPort,
                PcmReceivePort = this.AssignedPcmInUdpPort,
                IpscSendHost = this.xrcSite.HostAddress,
                IpscSendPort = this.AssignedIpscOutUdpPort,
                PcmSendHost = sipSession.Host,
                PcmSendPort = this.AssignedPcmOutUdpPort
            };
        }

        protected override void OnStreamingServerSetupSuccessful()
        {
            AnswerPhoneAndAskSites(promptStreamingServerId != null);
        }

        /// <summary>
        /// The radio is in the call.
        /// </summary>
        protected override void OnXrcSiteReplyReceived()
        {
            IctState.Value = InterconnectState.Incall;
        }

        /// <summary>
        /// The phone's audio target went with the setup request.
        /// </summary>
        protected override void OnSipSessionSetupSuccessful()
        {
        }
    }
}
