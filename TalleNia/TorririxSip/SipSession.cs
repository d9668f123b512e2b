using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Konnetic.Signalling.Sip;
using TalleNia.Util;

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
    /// A SIP call with one gateway. The session holds the gateway (its TorririxSipResource) from
    /// its creation until it shuts down; once shut down it stays so.
    /// </summary>
    public abstract class SipSession
    {
        /// <summary>
        /// Raised after each state change, outside the session's lock.
        /// </summary>
        public event SipSessionStateHandler OnSessionStateChange;

        protected readonly TorririxSipServer server;
        protected readonly TorririxSipResource resource;
        protected readonly TorririxDebug debug = TorririxDebug.GetInstance();
        /// <summary>
        /// Guards the state and the subclasses' dialog fields (the SIP thread and the call
        /// sessions both change them).
        /// </summary>
        protected readonly object sessionLock = new object();
        private SipSessionState state = SipSessionState.Idle;

        public string CallId { get; protected set; }

        /// <summary>
        /// The gateway's address; the media goes there.
        /// </summary>
        public string Host { get; protected set; }

        /// <summary>
        /// The gateway's SIP port.
        /// </summary>
        public int Port { get; protected set; }

        /// <summary>
        /// The gateway's RTP port, from its SDP.
        /// </summary>
        public int OutMediaPort { get; protected set; }

        protected SipSession(string callId, TorririxSipServer server, TorririxSipResource resource)
        {
            this.CallId = callId;
            this.server = server;
            this.resource = resource;
            this.Host = resource.Host;
            this.Port = resource.Port;
            resource.Assign(this);
        }

        public SipSessionState State
        {
            get { return state; }
            set
            {
                lock (sessionLock)
                {
                    // A late ACK, answer or a second BYE/CANCEL changes nothing once the call is over.
                    if (state == SipSessionState.Shutdown)
                    {
                        return;
                    }
                    if (value == SipSessionState.Shutdown)
                    {
                        EndDialog();
                        resource.Free();
                        server.FreeSipGateway(resource);
                    }
                    state = value;
                }
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(CallId, null, TorririxConfigurationLib.TorririxCallType.Unknown,
                        "SIP Session State Change to {0}", value);
                }
                SipSessionStateHandler handler = OnSessionStateChange;
                if (handler != null)
                {
                    handler(value, this);
                }
            }
        }

        /// <summary>
        /// Ends the SIP side of the call on Shutdown (BYE, CANCEL or a final error), called under
        /// sessionLock.
        /// </summary>
        protected abstract void EndDialog();

        public abstract void OnRequestReceived(object sender, SipRequest request);

        /// <summary>
        /// Sends a request to the gateway.
        /// </summary>
        protected void Send(SipRequest request)
        {
            debug.LogLine(DebugLvl.SIP_SVR, "--> {0}-{1}", CallId, request.Method);
            server.SendDirect(request, resource.SipEndPoint);
        }

        /// <summary>
        /// This machine's SIP URI as the gateway reaches it, for the Contact of the dialog.
        /// </summary>
        protected SipUri LocalContact()
        {
            return new SipUri("sip:torririx@" + LocalAddress() + ":"
                + TorririxConfigurationLib.TorririxConfiguration.GetInstance().SipListenPorts[0].Port);
        }

        /// <summary>
        /// The address of this machine that packets to the gateway leave from. Connecting a UDP
        /// socket sends nothing; it only makes the system choose the route.
        /// </summary>
        protected string LocalAddress()
        {
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Connect(resource.SipEndPoint);
                return ((IPEndPoint)probe.LocalEndPoint).Address.ToString();
            }
        }

        /// <summary>
        /// An SDP body offering (or answering with) PCMU audio on this machine at the given port,
        /// and telephone-events (RFC 4733), the form in which the phone's keys reach the streaming
        /// server.
        /// </summary>
        protected byte[] MakeSdp(int localPort)
        {
            string address = LocalAddress();
            long version = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
            return Encoding.ASCII.GetBytes("v=0\r\n" +
                                           "o=- " + version + " " + version + " IN IP4 " + address + "\r\n" +
                                           "s=-\r\n" +
                                           "c=IN IP4 " + address + "\r\n" +
                                           "t=0 0\r\n" +
                                           "m=audio " + localPort + " RTP/AVP 0 101\r\n" +
                                           "a=rtpmap:0 PCMU/8000\r\n" +
                                           "a=rtpmap:101 telephone-event/8000\r\n" +
                                           "a=fmtp:101 0-15\r\n" +
                                           "a=ptime:30\r\n" +
                                           "a=sendrecv\r\n");
        }

        /// <summary>
        /// The port of the first m=audio line of an SDP body; 0 when there is none.
        /// </summary>
        protected static int ReadMediaPort(byte[] sdp)
        {
            string media = Encoding.ASCII.GetString(sdp ?? new byte[0])
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .FirstOrDefault(line => line.StartsWith("m=audio "));
            int port = 0;
            if (media != null)
            {
                int.TryParse(media.Split(' ')[1], out port);
            }
            return port;
        }

        public override string ToString()
        {
            return string.Format("{0} CallId:{1} Gateway:{2}:{3} State:{4}", GetType().Name, CallId, Host, Port, State);
        }
    }
}
