using System;
using System.Collections.Generic;
using TalleNia.TorririxPipes.Messages;
using TalleNia.TorririxSip;
using TalleNia.Xrc.Site;
using TorririxConfigurationLib;

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// A phone calling a talk group. Declared with the members the code calls; the [calls] issue
    /// writes it.
    /// </summary>
    public class TorririxInboundGroupInterconnect : TorririxInterconnectSession
    {
        public TorririxInboundGroupInterconnect(TorririxPromptInterconnectSession req, int sourceId, List<XrcSite> sites, int pcmInUdpPort)
            : base((TorririxSipInboundSession)req.sipSession, sourceId, UnitType.Group, sites, pcmInUdpPort, 0)
        {
        }

        public TorririxInboundGroupInterconnect(TorririxSipInboundSession inv, int sourceId, List<XrcSite> sites)
            : base(inv, sourceId, UnitType.Group, sites)
        {
        }

        protected override void ProcessStreamingServerMessage(TorririxStreamingServerMessage msg)
        {
            throw new NotImplementedException("The [calls] issue writes the inbound group interconnect.");
        }

        protected override XssSetupRequest GetStreamingServerSetupRequest()
        {
            throw new NotImplementedException("The [calls] issue writes the inbound group interconnect.");
        }

        protected override void OnStreamingServerSetupSuccessful()
        {
            throw new NotImplementedException("The [calls] issue writes the inbound group interconnect.");
        }

        protected override void OnXrcSiteReplyReceived()
        {
            throw new NotImplementedException("The [calls] issue writes the inbound group interconnect.");
        }

        protected override void OnSipSessionSetupSuccessful()
        {
            throw new NotImplementedException("The [calls] issue writes the inbound group interconnect.");
        }
    }
}
