using System;
using Konnetic.Signalling.Sip;
using TorririxConfigurationLib;
using TalleNia.Util;

namespace TalleNia.TorririxSip
{
    /// <summary>
    /// A call to a phone number through a gateway: an INVITE to the dialled number at the gateway,
    /// Incall once the gateway answers.
    /// </summary>
    public class SipOutboundSession : SipSession
    {
        /// <summary>
        /// The INVITE sent (null before SendRequest); pending until its final answer or expiry.
        /// </summary>
        private InviteRequest invite;
        private bool pending;
        /// <summary>
        /// The gateway's 200 OK; null before it and once the gateway has sent BYE.
        /// </summary>
        private SipResponse answer;

        /// <summary>
        /// The Call-ID is made at once: the server registers the session by it before any INVITE.
        /// </summary>
        public SipOutboundSession(TorririxSipServer server, TorririxSipResource resource)
            : base(Guid.NewGuid().ToString(), server, resource)
        {
        }

        /// <summary>
        /// Sends the INVITE for sip:dialString@gateway offering audio at localPcmPort. A dial
        /// string that makes no valid SIP URI throws SipUriFormatException.
        /// </summary>
        public void SendRequest(string dialString, int localPcmPort)
        {
            InviteRequest request = InviteRequest.CreateInviteRequest(new SipUri("sip:" + dialString + "@" + resource.SipEndPoint));
            request.CallId.CallId = CallId;
            request.AddHeader(new FromHeaderField(new SipUri("sip:torririx@TORRIRIX-" + (TorririxConfiguration.GetInstance().Alias ?? "NONE") + ":" + TorririxConfiguration.GetInstance().SipListenPorts[0].Port)));
            request.AddHeader(new ContactHeaderField(LocalContact()));
            request.AddHeader(new ContentTypeHeaderField());
            request.Body = MakeSdp(localPcmPort);
            request.ResponseReceived += new EventHandler<ResponseReceivedEventArgs>(OnResponseReceived);
            request.MessageExpired += new EventHandler<MessageExpiredEventArgs>(OnInviteExpired);
            lock (sessionLock)
            {
                invite = request;
                pending = true;
            }
            Send(request);
        }

        private void OnResponseReceived(object sender, ResponseReceivedEventArgs args)
        {
            SipResponse response = args.Response;
            debug.LogLine(DebugLvl.SIP_SVR, "<-- {0}-{1}", CallId, response.StatusCode);
            int code = (int)response.StatusCode;
            if (code < 200)
            {
                return;
            }
            lock (sessionLock)
            {
                pending = false;
                if (code < 300)
                {
                    OutMediaPort = ReadMediaPort(response.Body);
                    answer = response;
                    Send(invite.CreateAck(response));
                    // An answer that crossed the CANCEL: the call it opened is ended at once.
                    if (State == SipSessionState.Shutdown)
                    {
                        Send(invite.CreateBye(response));
                    }
                }
            }
            State = code < 300 ? SipSessionState.Incall : SipSessionState.Shutdown;
        }

        private void OnInviteExpired(object sender, MessageExpiredEventArgs args)
        {
            lock (sessionLock)
            {
                pending = false;
            }
            State = SipSessionState.Shutdown;
        }

        protected override void EndDialog()
        {
            if (answer != null)
            {
                Send(invite.CreateBye(answer));
            }
            else if (pending)
            {
                Send(invite.CreateCancel());
            }
        }

        public override void OnRequestReceived(object sender, SipRequest request)
        {
            if (request.Method == "BYE")
            {
                lock (sessionLock)
                {
                    answer = null;
                }
                State = SipSessionState.Shutdown;
            }
        }
    }
}
