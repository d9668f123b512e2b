using Konnetic.Signalling.Sip;
using TorririxConfigurationLib;
using TalleNia.Util;

namespace TalleNia.TorririxSip
{
    /// <summary>
    /// A call from a gateway: the INVITE it sent, answered by AcceptRequest or RejectRequest. The
    /// dialled user part names a SIP contact, which gives the radio unit called.
    /// </summary>
    public class TorririxSipInboundSession : SipSession
    {
        /// <summary>
        /// The gateway's INVITE; answered when pending is false.
        /// </summary>
        private readonly SipRequest invite;
        private bool pending = true;
        /// <summary>
        /// The 200 OK sent; null before it and once the gateway has sent BYE.
        /// </summary>
        private SipResponse answer;

        public TorririxSipInboundSession(TorririxSipServer server, SipRequest invite, TorririxSipResource resource)
            : base(invite.CallId.CallId, server, resource)
        {
            this.invite = invite;
            this.OutMediaPort = ReadMediaPort(invite.Body);
            this.To = invite.RequestUri.User ?? string.Empty;

            // An alias that names no contact leaves TargetId 0: the server then keeps the call
            // without handing it on.
            SipContactLookupEntry contact = TorririxController.GetInstance().FindSipContact(this.To);
            if (contact != null)
            {
                this.InviteTargetType = contact.Unit.Type;
                this.TargetId = contact.Unit.Id;
            }
        }

        public int TargetId { get; set; }

        public UnitType InviteTargetType { get; private set; }

        /// <summary>
        /// The dialled user part (a SIP contact alias).
        /// </summary>
        public string To { get; private set; }

        /// <summary>
        /// Answers the INVITE with 200 OK and an SDP for this machine at localPort; the call is
        /// Incall on the gateway's ACK. Nothing when the INVITE is no longer pending.
        /// </summary>
        public void AcceptRequest(int localPort)
        {
            lock (sessionLock)
            {
                if (!pending)
                {
                    return;
                }
                SipResponse ok = new SipResponse(invite, SipStatusCode.Ok);
                ok.AddHeader(new ContactHeaderField(LocalContact()));
                ok.AddHeader(new ContentTypeHeaderField());
                ok.Body = MakeSdp(localPort);
                Respond(ok);
                answer = ok;
            }
        }

        /// <summary>
        /// Declines the INVITE while it is pending; the state stays as it is.
        /// </summary>
        public void RejectRequest()
        {
            lock (sessionLock)
            {
                if (pending)
                {
                    Respond(new SipResponse(invite, SipStatusCode.Decline));
                }
            }
        }

        private void Respond(SipResponse response)
        {
            debug.LogLine(DebugLvl.SIP_SVR, "--> {0}-{1}", CallId, response.StatusCode);
            invite.SendResponse(response);
            pending = false;
        }

        protected override void EndDialog()
        {
            if (answer != null)
            {
                Send(invite.CreateBye(answer));
            }
            else
            {
                RejectRequest();
            }
        }

        public override void OnRequestReceived(object sender, SipRequest request)
        {
            switch (request.Method)
            {
                case "ACK":
                    lock (sessionLock)
                    {
                        if (answer == null)
                        {
                            return;
                        }
                    }
                    State = SipSessionState.Incall;
                    break;
                case "BYE":
                case "CANCEL":
                    // The server answers the BYE or CANCEL itself; a cancelled INVITE gets 487.
                    lock (sessionLock)
                    {
                        if (request.Method == "CANCEL" && pending)
                        {
                            Respond(new SipResponse(invite, SipStatusCode.RequestTerminated));
                        }
                        else if (request.Method == "BYE")
                        {
                            answer = null;
                        }
                    }
                    State = SipSessionState.Shutdown;
                    break;
            }
        }
    }
}
