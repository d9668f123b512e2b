using System;
using Konnetic.Signalling.Sip;
using TorririxConfigurationLib;

namespace TalleNia.TorririxSip
{
    /// <summary>
    /// A call from a gateway. Declared with the members the code calls; the [sip-sessions] issue
    /// writes it.
    /// </summary>
    public class TorririxSipInboundSession : SipSession
    {
        public TorririxSipInboundSession(TorririxSipServer server, SipRequest invite, TorririxSipResource resource)
        {
            throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions.");
        }

        public int TargetId { get; set; }

        public UnitType InviteTargetType { get; private set; }

        public string To { get; private set; }

        public void AcceptRequest(int localPort)
        {
            throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions.");
        }

        public void RejectRequest()
        {
            throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions.");
        }

        public override void OnRequestReceived(object sender, SipRequest request)
        {
            throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions.");
        }
    }
}
