using System;
using Konnetic.Signalling.Sip;

namespace TalleNia.TorririxSip
{
    public enum SipSessionState
    {
        Idle,
        Incall,
        Shutdown
    }

    public delegate void SipInviteHandler(TorririxSipInboundSession session);

    public delegate void SipSessionStateHandler(SipSessionState state, SipSession session);

    /// <summary>
    /// A SIP call with a gateway. Declared with the members the code calls; the [sip-sessions]
    /// issue writes it.
    /// </summary>
    public abstract class SipSession
    {
        public event SipSessionStateHandler OnSessionStateChange;

        public string CallId { get; protected set; }

        public string Host { get; protected set; }

        public int Port { get; protected set; }

        public int OutMediaPort { get; protected set; }

        public virtual SipSessionState State
        {
            get { throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions."); }
            set { throw new NotImplementedException("The [sip-sessions] issue writes the SIP sessions."); }
        }

        public abstract void OnRequestReceived(object sender, SipRequest request);
    }
}
