using System;
using TalleNia.TorririxPipes.Messages;
using TalleNia.TorririxSip;
using TalleNia.Xrc.Site;
using TorririxConfigurationLib;

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// A phone calling a radio. Declared with the members the code calls; the [calls] issue
    /// writes it.
    /// </summary>
    public class TorririxInboundPrivateInterconnect : TorririxPrivateInterconnectSession
    {
        public TorririxInboundPrivateInterconnect(TorririxPromptInterconnectSession req, int sourceId, XrcSite site)
            : base((TorririxSipInboundSession)req.sipSession, sourceId, UnitType.Su, site)
        {
        }

        public TorririxInboundPrivateInterconnect(TorririxSipInboundSession inv, int sourceId, XrcSite site)
            : base(inv, sourceId, UnitType.Su, site)
        {
        }

        protected override XssSetupRequest GetStreamingServerSetupRequest()
        {
            throw new NotImplementedException("The [calls] issue writes the inbound private interconnect.");
        }

        protected override void OnStreamingServerSetupSuccessful()
        {
            throw new NotImplementedException("The [calls] issue writes the inbound private interconnect.");
        }

        protected override void OnXrcSiteReplyReceived()
        {
            throw new NotImplementedException("The [calls] issue writes the inbound private interconnect.");
        }

        protected override void OnSipSessionSetupSuccessful()
        {
            throw new NotImplementedException("The [calls] issue writes the inbound private interconnect.");
        }
    }
}
