using System;
using Konnetic.Signalling.Sip;

namespace TalleNia.TorririxSip
{
    /// <summary>
    /// A call to a gateway. Declared with the members the code calls; the [sip-sessions] issue
    /// writes it.
    /// </summary>
    public class SipOutboundSession : SipSession
    {
        public SipOutboundSession(TorririxSipServer server, TorririxSipResource resource)
        {
            throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions.");
        }

        public void SendRequest(string dialString, int localPcmPort)
        {
            throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions.");
        }

        public override void OnRequestReceived(object sender, SipRequest request)
        {
            throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions.");
        }
    }
}
