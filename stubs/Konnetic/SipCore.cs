// Stands in for the Konnetic SIP library (the SIP core: its UDP transport and transactions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Konnetic.Common;
using Konnetic.Common.Configuration;
using Konnetic.Common.Net;
using Konnetic.Net.Transport;
using Konnetic.Signalling.Sip;

namespace Konnetic.Signalling
{
    /// <summary>
    /// Sends and receives SIP messages over one UDP socket and keeps their transactions (RFC 3261
    /// section 17, kept simple: requests are not retransmitted).
    /// </summary>
    public class SipCore
    {
        private readonly object sync = new object();
        /// <summary>Keyed by Via branch and method (an ACK goes to its INVITE's).</summary>
        private readonly Dictionary<string, ServerTransaction> serverTransactions = new Dictionary<string, ServerTransaction>();
        private readonly Dictionary<string, ClientTransaction> clientTransactions = new Dictionary<string, ClientTransaction>();
        private UdpClient udp;
        private IPEndPoint listenEndPoint;

        /// <summary>A new request came in (not a retransmission, not the ACK of an error response).</summary>
        public event EventHandler<RequestReceivedEventArgs> RequestReceived;
        /// <summary>A received request made a server transaction (every method but ACK).</summary>
        public event EventHandler<TransactionEventArgs> ServerTransactionCreated;
        /// <summary>A request sent here got no final answer in time.</summary>
        public event EventHandler<TransactionTimeoutEventArgs> TransactionTimedOut;
        /// <summary>A 2xx to an INVITE was sent or received.</summary>
        public event EventHandler<DialogCreatedEventArgs> DialogCreated;
        public event EventHandler<DataReceivedEventArgs> DataReceived;
        /// <summary>A response that answers no request sent here.</summary>
        public event EventHandler<ResponseReceivedEventArgs> UnmatchedResponseReceived;

        public void StartListening(IPEndPoint endPoint, TransportProtocol protocol)
        {
            udp = new UdpClient(endPoint);
            listenEndPoint = (IPEndPoint)udp.Client.LocalEndPoint;
            Thread receiver = new Thread(Receive);
            receiver.IsBackground = true;
            receiver.Name = "SipCore " + listenEndPoint;
            receiver.Start();
        }

        private void Receive()
        {
            while (true)
            {
                IPEndPoint source = null;
                byte[] data;
                try
                {
                    data = udp.Receive(ref source);
                }
                catch (SocketException)
                {
                    // e.g. the unreachable-port report of an earlier datagram
                    continue;
                }
                DataReceived?.Invoke(this, new DataReceivedEventArgs());
                SipMessage message;
                try
                {
                    message = SipMessage.Parse(data);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    // not a SIP message: dropped
                    continue;
                }
                message.Source = source;
                if (message is SipRequest)
                {
                    OnRequest((SipRequest)message);
                }
                else
                {
                    OnResponse((SipResponse)message);
                }
            }
        }

        private static string Key(SipMessage message, string method)
        {
            return (message.ViaHeaders[0].Branch ?? message.CallId.CallId + "/" + message.CSeq.Number) + " " + method;
        }

        /// <summary>
        /// Drops transactions that finished long enough ago that no retransmission is expected.
        /// </summary>
        private void Purge()
        {
            DateTime limit = DateTime.UtcNow - SipTimers.Linger;
            foreach (string key in serverTransactions.Where(t => t.Value.Finished < limit).Select(t => t.Key).ToList())
            {
                serverTransactions.Remove(key);
            }
            foreach (string key in clientTransactions.Where(t => t.Value.Finished < limit).Select(t => t.Key).ToList())
            {
                clientTransactions.Remove(key);
            }
        }

        private void OnRequest(SipRequest request)
        {
            bool isAck = request.Method == "ACK";
            ServerTransaction transaction;
            bool created = false;
            SipResponse lastResponse;
            lock (sync)
            {
                Purge();
                serverTransactions.TryGetValue(Key(request, isAck ? "INVITE" : request.Method), out transaction);
                if (transaction == null && !isAck)
                {
                    transaction = request.Method == "INVITE"
                        ? new InviteServerTransaction(this, request) : new ServerTransaction(this, request);
                    request.Transaction = transaction;
                    serverTransactions.Add(Key(request, request.Method), transaction);
                    created = true;
                }
                lastResponse = transaction == null ? null : transaction.LastResponse;
            }
            if (isAck)
            {
                // The ACK of an error response ends its INVITE's transaction; the ACK of a 2xx is a
                // request of its own.
                if (lastResponse == null || (int)lastResponse.StatusCode < 300)
                {
                    RequestReceived?.Invoke(this, new RequestReceivedEventArgs(request));
                }
                return;
            }
            if (!created)
            {
                // A retransmission is answered again from its transaction.
                if (lastResponse != null)
                {
                    Send(lastResponse, transaction.LastDestination);
                }
                return;
            }
            ServerTransactionCreated?.Invoke(this, new TransactionEventArgs(transaction));
            RequestReceived?.Invoke(this, new RequestReceivedEventArgs(request));
            InviteServerTransaction invite = transaction as InviteServerTransaction;
            if (invite != null && !invite.BlockTrying && invite.LastResponse == null)
            {
                SendResponse(new SipResponse(request, SipStatusCode.Trying));
            }
        }

        private void OnResponse(SipResponse response)
        {
            string key = Key(response, response.CSeq.Method);
            ClientTransaction transaction;
            bool repeated = false;
            lock (sync)
            {
                Purge();
                clientTransactions.TryGetValue(key, out transaction);
                if (transaction != null)
                {
                    repeated = transaction.Final != null;
                    if (!repeated && (response.IsFinal || transaction.Request.Method == "INVITE"))
                    {
                        // An INVITE waits for its final answer as long as it takes once anything
                        // answers; other requests wait for the final one.
                        transaction.Answered = true;
                        transaction.Timer.Dispose();
                    }
                    if (!repeated && response.IsFinal)
                    {
                        transaction.Final = response;
                        transaction.Finished = DateTime.UtcNow;
                        if (transaction.Request.Method == "INVITE" && (int)response.StatusCode >= 300)
                        {
                            transaction.Ack = transaction.Request.CreateAck(response);
                            transaction.AckDestination = transaction.Destination;
                        }
                    }
                }
            }
            ResponseReceivedEventArgs args = new ResponseReceivedEventArgs(response, new TransportAddress(response.Source));
            if (transaction == null)
            {
                UnmatchedResponseReceived?.Invoke(this, args);
                return;
            }
            if (response.IsFinal && transaction.Ack != null)
            {
                Send(transaction.Ack, transaction.AckDestination);
            }
            if (repeated)
            {
                return;
            }
            if (response.IsFinal && (int)response.StatusCode < 300 && response.CSeq.Method == "INVITE")
            {
                DialogCreated?.Invoke(this, new DialogCreatedEventArgs());
            }
            transaction.Request.OnResponseReceived(this, args);
        }

        /// <summary>
        /// Sends a response to a received request through its server transaction, to where the
        /// request came from.
        /// </summary>
        public void SendResponse(SipResponse response)
        {
            ServerTransaction transaction = response.Request == null ? null : response.Request.Transaction;
            if (transaction == null)
            {
                throw new InvalidOperationException("The response answers no received request.");
            }
            Respond(transaction, response, transaction.OriginalRequest.Source);
        }

        /// <summary>
        /// Sends a response to the given destination (still kept by its transaction, if any, to
        /// answer retransmissions).
        /// </summary>
        public void SendResponseDirect(SipResponse response, DestinationTuple destination)
        {
            Respond(response.Request == null ? null : response.Request.Transaction, response, destination.EndPoint);
        }

        private void Respond(ServerTransaction transaction, SipResponse response, IPEndPoint destination)
        {
            if (transaction != null)
            {
                lock (sync)
                {
                    transaction.LastResponse = response;
                    transaction.LastDestination = destination;
                    if (response.IsFinal)
                    {
                        transaction.Finished = DateTime.UtcNow;
                    }
                }
            }
            Send(response, destination);
            if (response.IsFinal && (int)response.StatusCode < 300 && response.CSeq.Method == "INVITE")
            {
                DialogCreated?.Invoke(this, new DialogCreatedEventArgs());
            }
        }

        /// <summary>
        /// Sends a request to the given destination. A request without Via gets this end's Via
        /// with a new branch. An ACK is kept by its INVITE's transaction (to acknowledge a repeated
        /// 2xx again); any other request gets a client transaction that matches its responses.
        /// </summary>
        public void SendRequestDirect(SipRequest request, DestinationTuple destination)
        {
            if (udp == null)
            {
                throw new InvalidOperationException("The SipCore is not listening.");
            }
            if (request.ViaHeaders.Count == 0)
            {
                IPAddress local = LocalAddress.Toward(listenEndPoint.Address, destination.EndPoint);
                request.ViaHeaders.Add(new ViaHeaderField(new HostPort(local.ToString(), listenEndPoint.Port), "z9hG4bK" + Token.New()));
            }
            lock (sync)
            {
                if (request.Method == "ACK")
                {
                    foreach (ClientTransaction invite in clientTransactions.Values.Where(t => t.Request.Method == "INVITE"
                        && t.Request.CallId.CallId == request.CallId.CallId && t.Request.CSeq.Number == request.CSeq.Number))
                    {
                        invite.Ack = request;
                        invite.AckDestination = destination.EndPoint;
                    }
                }
                else
                {
                    string key = Key(request, request.Method);
                    ClientTransaction transaction = new ClientTransaction(request, destination.EndPoint);
                    int seconds = request.Expires == null ? SipTimers.DefaultExpiresSeconds : request.Expires.Seconds;
                    clientTransactions[key] = transaction;
                    transaction.Timer = new Timer(state => Expire(key, transaction), null, seconds * 1000, Timeout.Infinite);
                }
            }
            Send(request, destination.EndPoint);
        }

        private void Expire(string key, ClientTransaction transaction)
        {
            lock (sync)
            {
                if (transaction.Answered)
                {
                    return;
                }
                transaction.Timer.Dispose();
                clientTransactions.Remove(key);
            }
            transaction.Request.OnMessageExpired(this);
            TransactionTimedOut?.Invoke(this, new TransactionTimeoutEventArgs());
        }

        private void Send(SipMessage message, IPEndPoint destination)
        {
            byte[] data = message.ToBytes();
            udp.Send(data, data.Length, destination);
        }
    }

    public class RequestReceivedEventArgs : EventArgs
    {
        public SipRequest Request { get; private set; }
        public TransportAddress Sender { get; private set; }

        internal RequestReceivedEventArgs(SipRequest request)
        {
            Request = request;
            Sender = new TransportAddress(request.Source);
        }
    }

    public class TransactionEventArgs : EventArgs
    {
        public ServerTransaction Transaction { get; private set; }

        internal TransactionEventArgs(ServerTransaction transaction)
        {
            Transaction = transaction;
        }
    }

    public class TransactionTimeoutEventArgs : EventArgs
    {
    }

    public class DialogCreatedEventArgs : EventArgs
    {
    }
}

namespace Konnetic.Signalling.Sip
{
    /// <summary>
    /// The transaction of a received request: it keeps the last response sent, to answer
    /// retransmissions.
    /// </summary>
    public class ServerTransaction
    {
        internal SipCore Core { get; private set; }
        public SipRequest OriginalRequest { get; private set; }
        internal SipResponse LastResponse { get; set; }
        internal IPEndPoint LastDestination { get; set; }
        internal DateTime Finished { get; set; }

        internal ServerTransaction(SipCore core, SipRequest request)
        {
            Core = core;
            OriginalRequest = request;
            // Only an INVITE may wait long for its answer; other requests count from their arrival,
            // so one never answered is still dropped.
            Finished = request.Method == "INVITE" ? DateTime.MaxValue : DateTime.UtcNow;
        }
    }

    /// <summary>
    /// The transaction of a received INVITE: it sends 100 Trying itself once the request's
    /// handlers return without an answer, unless BlockTrying is set.
    /// </summary>
    public class InviteServerTransaction : ServerTransaction
    {
        public bool BlockTrying { get; set; }

        internal InviteServerTransaction(SipCore core, SipRequest request) : base(core, request)
        {
        }
    }

    /// <summary>
    /// The transaction of a request sent here.
    /// </summary>
    internal class ClientTransaction
    {
        internal SipRequest Request { get; private set; }
        internal IPEndPoint Destination { get; private set; }
        internal Timer Timer { get; set; }
        /// <summary>Set once the expiry timer is stopped by an answer.</summary>
        internal bool Answered { get; set; }
        internal SipResponse Final { get; set; }
        /// <summary>The ACK of the final response, sent again when that response is repeated.</summary>
        internal SipRequest Ack { get; set; }
        internal IPEndPoint AckDestination { get; set; }
        internal DateTime Finished { get; set; }

        internal ClientTransaction(SipRequest request, IPEndPoint destination)
        {
            Request = request;
            Destination = destination;
            Finished = DateTime.MaxValue;
        }
    }

    public class ResponseReceivedEventArgs : EventArgs
    {
        public SipResponse Response { get; private set; }
        public TransportAddress Sender { get; private set; }

        internal ResponseReceivedEventArgs(SipResponse response, TransportAddress sender)
        {
            Response = response;
            Sender = sender;
        }
    }

    public class MessageExpiredEventArgs : EventArgs
    {
    }
}
