/*
 * Represents one configured SIP gateway and tracks whether it answers and whether a SipSession
 * holds it. A timer raised every PING_INTERVAL_MS sends an OPTIONS probe through the shared SIP
 * server. A reply marks the gateway alive, while PING_TIMEOUT_MS without any reply, timed from the
 * first unanswered probe, marks it dead. Connection events are logged only when IsAlive actually
 * changes. While a session holds the resource, no probes are sent and the wait is cleared, so its
 * liveness stays frozen until it is freed.
 */
using System;
using System.Net;
using System.Timers;

using TorririxConfigurationLib;
using TalleNia.XmlLogger;
using Konnetic.Signalling.Sip;

using TalleNia.Util;
using TorririxConfigurationLib.Logging.EventLogs;

namespace TalleNia.TorririxSip
{
    public class TorririxSipResource
    {

        // Constants
        public const double PING_INTERVAL_MS = 5000;
        /// <summary>
        /// Equals four ping intervals. With probes at 0, 5, 10 and 15 seconds all unanswered, the
        /// tick at about 20 seconds is the first that can mark the gateway dead.
        /// </summary>
        const int PING_TIMEOUT_MS = 20000;
        // Enum
        private enum PingState { ResponseReceived, WaitingForResponse }
        // Private Members
        private bool isPinging = false;

        private SipSession assignedSession = null;
        private string host = string.Empty;
        private int port;
        private TorririxSipResourceType configType;

        private bool isPendingRemoval = false;
        private bool isAlive = false;

        private Timer pingTimer = new Timer();
        /// <summary>
        /// Starts in ResponseReceived, so a new resource cannot time out before its first probe.
        /// IsAlive still starts false, so the resource stays unavailable until the first reply.
        /// </summary>
        private StateStopwatch<PingState> pingStateTimer = new StateStopwatch<PingState>(PingState.ResponseReceived);

        // Public Members
        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                host = value;
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        /// <summary>
        /// Null when Host is not a literal IP address; RequestOptions then sends no probe, while
        /// Filename dereferences it without a check.
        /// </summary>
        public IPEndPoint SipEndPoint
        {
            get
            {
                IPAddress ip = null;
                if (IPAddress.TryParse(host, out ip))
                {
                    return new IPEndPoint(ip, Port);
                }
                else
                {
                    return null;
                }
            }
        }

        public TorririxSipResourceType Type
        {
            get
            {
                return configType;
            }
            set
            {
                configType = value;
            }
        }

        public bool IsPendingRemoval
        {
            get
            {
                return isPendingRemoval;
            }
            set
            {
                isPendingRemoval = value;
            }
        }

        public bool IsAlive
        {
            get
            {
                return isAlive; 
            }
            private set
            {
                isAlive = value;
            }
        }

        public bool IsAssigned
        {
            get
            {
                return !(assignedSession == null);
            }
        }

        public bool IsAvailable
        {
            get
            {
                return IsAlive && !IsAssigned && !IsPendingRemoval;
            }
        }

        // Constructors
        public TorririxSipResource() { }
        /// <summary>
        /// Only this constructor sets the ping interval and attaches OnPingTimer to the timer.
        /// </summary>
        public TorririxSipResource(string host, int port, TorririxSipResourceType type)
        {
            this.Type = type;
            this.Host = host;
            this.Port = port;

            //Create timer:
            pingTimer.Interval = PING_INTERVAL_MS;
            pingTimer.Elapsed += new ElapsedEventHandler(OnPingTimer);
        }

        /// <summary>
        /// A second call while pinging does nothing. The first probe goes out at once rather than
        /// after the first five-second tick.
        /// </summary>
        public void StartPinging()
        {
            if (!isPinging)
            {
                pingTimer.Start();
                RequestOptions();
            }

            isPinging = true;
        }

        /// <summary>
        /// Stopping the timer does not detach the handlers of probes already sent, so a late reply
        /// or expiry can still change IsAlive.
        /// </summary>
        public void StopPinging()
        {
            if (isPinging)
            {
                pingTimer.Stop();
            }

            isPinging = false;
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so it can run alongside the
        /// probe reply and expiry handlers.
        /// </summary>
        private void OnPingTimer(object sender, ElapsedEventArgs args)
        {
            if (!IsAssigned)
            {
                // If it's not busy check if it has timed out already:
                if (pingStateTimer.Value == PingState.WaitingForResponse &&
                   pingStateTimer.Milliseconds >= PING_TIMEOUT_MS)
                {
                    // The dead transition is logged against the configured host, and only once,
                    // because IsAlive is already false on later ticks.
                    if (IsAlive)
                    {
                        TorririxEventLog.GetInstance().Log(new TorririxEventLogSipConnectionEvent()
                        {
                            EndPoint = host,
                            Port = Port,
                            IsConnected = false,
                            Time = DateTime.UtcNow
                        });
                    }
                    IsAlive = false;
                }

                // Request options again:
                RequestOptions();
            }
            else
            {
                // It is busy, so just reset the timer:
                pingStateTimer.Value = PingState.ResponseReceived;
            }
            
        }

        public void RequestOptions()
        {
            // Nothing is sent while the SIP server is down or the host is no IP address, and the
            // wait state is left untouched so no timeout starts from an unsent probe.
            if (TorririxSipServer.GetInstance().IsRunning && this.SipEndPoint != null)
            {
                // The first URI is sip: plus the endpoint's address:port. The second names this
                // server as torririx@TORRIRIX- followed by Alias, or NONE when Alias is null, and
                // the first configured listen port, so SipListenPorts must hold at least one
                // entry.
                OptionsRequest request = OptionsRequest.CreateOptionsRequest(
                    new SipUri("sip:" + this.SipEndPoint.ToString()),
                    new SipUri("sip:torririx@TORRIRIX-" + (TorririxConfiguration.GetInstance().Alias ?? "NONE") + ":" + TorririxConfiguration.GetInstance().SipListenPorts[0].Port));

                request.Expires = new ExpiresHeaderField(2);
                // Handlers are attached per request, so a reply or expiry from any earlier probe
                // still updates this resource.
                request.MessageExpired += new EventHandler<MessageExpiredEventArgs>(OnPingTimeout);
                request.ResponseReceived += new EventHandler<ResponseReceivedEventArgs>(OnPingResponse);

                if (pingStateTimer.Value != PingState.WaitingForResponse)
                {
                    pingStateTimer.Value = PingState.WaitingForResponse;
                }

                TorririxSipServer.GetInstance().SendDirect(request, this.SipEndPoint);
            }
        }

        /// <summary>
        /// Any response counts, whatever its status. The connect event records the responder's
        /// address from args.Sender rather than the configured host.
        /// </summary>
        private void OnPingResponse(object sender, ResponseReceivedEventArgs args)
        {
            // We got a response so set state to received:
            pingStateTimer.Value = PingState.ResponseReceived;
            if (!IsAlive)
            {
                TorririxEventLog.GetInstance().Log(new TorririxEventLogSipConnectionEvent()
                {
                    EndPoint = args.Sender.Address,
                    Port = args.Sender.Port,
                    IsConnected = true,
                    Time = DateTime.UtcNow
                });
            }
            IsAlive = true;
        }

        private void OnPingTimeout(object sender, MessageExpiredEventArgs args)
        {
            // SipEndPoint is non-null here, because RequestOptions only sends a probe, and so only
            // attaches this handler, when the host parsed as an IP address.
            TorririxDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, 
                "SIP Gateway unreachable From:" + SipEndPoint.ToString());

            // One expired probe is not enough: as in OnPingTimer, the gateway is dead only once
            // no reply has come for PING_TIMEOUT_MS.
            if (pingStateTimer.Milliseconds < PING_TIMEOUT_MS)
            {
                return;
            }
            if (IsAlive)
            {
                TorririxEventLog.GetInstance().Log(new TorririxEventLogSipConnectionEvent()
                {
                    EndPoint = host,
                    Port = Port,
                    IsConnected = false,
                    Time = DateTime.UtcNow
                });
            }
            IsAlive = false;
        }

        /// <summary>
        /// Replaces any current session without a check. Passing null leaves the resource
        /// unassigned, just as Free does.
        /// </summary>
        public void Assign(SipSession session)
        {
            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_SIP_RESOURCE])
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_SIP_RESOURCE,
                    "Assigning {0} to {1}",
                    this.ToString(), (session != null) ? session.ToString() : "NULL SESSION ERROR!!!");
            }
            this.assignedSession = session;
        }

        /// <summary>
        /// Clears whichever session holds the resource. If pinging is on, the next timer tick
        /// resumes probing.
        /// </summary>
        public void Free()
        {
            if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_SIP_RESOURCE])
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_SIP_RESOURCE,
                    "Freeing {0} from {1}",
                    this.ToString(), (assignedSession != null) ? assignedSession.ToString() : "NULL SESSION ERROR");
            }
            this.assignedSession = null;
        }

        public string Filename
        {
            get
            {
                // Joins the data location, endpoint address, port and numeric Type with ^
                // separators. For example, port 5060 and Type value 2 give location, address,
                // ^5060^2, then the extension.
                return TorririxSipServer.SIP_RESOURCES_DATA_LOC + SipEndPoint.Address + "^" + SipEndPoint.Port + "^" + (int)Type + TorririxSipServer.SIP_RESOURCES_FILENAME_EXTENSION;
            }
        }

        public override string ToString()
        {
            return string.Format("Sip Resource - {0}:{1} Type:{2} IsAlive:{3} IsAssigned:{4} IsAvailable:{5}", 
                 Host, Port, Type, IsAlive, IsAssigned, IsAvailable);
        }
    }
}
