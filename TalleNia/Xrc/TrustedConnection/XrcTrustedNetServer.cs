using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using TalleNia.Util;
using TalleNia.Xrc.TrustedConnection.Messages;

namespace TalleNia.Xrc.TrustedConnection
{
    /// <summary>
    /// Our end of the trusted connection to one site's server. A worker thread connects to
    /// Host:Port, reads whole frames and hands them on; it connects again after every loss until
    /// Stop. A timer sends keep-alives, drops a link that has gone quiet and times out
    /// transactions.
    /// </summary>
    public class XrcTrustedNetServer
    {
        public const int KEEP_ALIVE_INTERVAL_MS = 5000;
        public const int DEAD_LINK_TIMEOUT_MS = 15000;
        public const int RECONNECT_DELAY_MS = 5000;
        public const int TRANSACTION_TIMEOUT_MS = 5000;
        private const int TIMER_INTERVAL_MS = 250;
        // Larger bodies are taken for a broken stream.
        private const int MAX_BODY_LEN = 1048576;

        /// <summary>
        /// Waiting: an ACK of the request came and the answer is still to come. Complete: the
        /// answer is in Received. Timeout: no answer within TRANSACTION_TIMEOUT_MS.
        /// </summary>
        public enum XrcTcTransResult
        {
            Waiting,
            Complete,
            Timeout
        }

        public delegate void XrcTcTransHandler(XrcTcTrans tcTrans, XrcTcTransResult result);
        public delegate void MessageHandler(XrcTrustedNetServer server, XrcTcMsg msg);
        public delegate void LinkHandler(XrcTrustedNetServer server, bool isUp);

        /// <summary>
        /// One request and its replies, matched by the request's MessageId. Every reply raises
        /// OnTransResult; after Complete or Timeout the transaction is closed, so a later message
        /// with the same id goes to OnMessage.
        /// </summary>
        public class XrcTcTrans
        {
            private readonly XrcTrustedNetServer server;
            private XrcTcMsg request;
            internal long Deadline;

            public event XrcTcTransHandler OnTransResult;

            internal XrcTcTrans(XrcTrustedNetServer server)
            {
                this.server = server;
            }

            public XrcTcMsg Received { get; private set; }

            public int SiteId
            {
                get { return server.SiteId; }
            }

            public int NetworkId
            {
                get { return server.NetworkId; }
            }

            internal string Id
            {
                get { return ByteShift.PrintByteArray(request.MessageId); }
            }

            /// <summary>
            /// Opens the transaction and sends the request. A link that is down is not thrown to
            /// the caller: the transaction then ends with Timeout.
            /// </summary>
            public void Send(XrcTcMsg msg)
            {
                request = msg;
                server.Open(this);
                try
                {
                    server.Send(msg);
                }
                catch (Exception e)
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "XRC Site:{0}-{1} transaction send failed: {2}", NetworkId, SiteId, e.Message);
                }
            }

            internal void Raise(XrcTcMsg received, XrcTcTransResult result)
            {
                if (received != null)
                {
                    Received = received;
                }
                RaiseEach(OnTransResult, "transaction result", this, result);
            }

            public override string ToString()
            {
                return String.Format("XRC TC TRANS Site:{0}-{1} Sent:[{2}] Received:[{3}]", NetworkId, SiteId, request, Received);
            }
        }

        private readonly Dictionary<string, XrcTcTrans> transactions = new Dictionary<string, XrcTcTrans>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private readonly object linkLock = new object();
        private readonly object sendLock = new object();
        private readonly object tickLock = new object();
        private Thread worker;
        private Timer timer;
        private TcpClient client;
        private volatile NetworkStream stream;
        private volatile bool stopped;
        private long lastSent;
        private long lastReceived;

        public event MessageHandler OnMessage;
        public event LinkHandler OnLink;

        public XrcTrustedNetServer(int networkId, int siteId, string host, int port)
        {
            this.NetworkId = networkId;
            this.SiteId = siteId;
            this.Host = host;
            this.Port = port;
        }

        public int NetworkId { get; private set; }
        public int SiteId { get; private set; }
        public string Host { get; private set; }
        public int Port { get; private set; }

        private bool IsLinkUp
        {
            get { return stream != null; }
        }

        /// <summary>
        /// Starts the worker and returns at once.
        /// </summary>
        public void Start()
        {
            timer = new Timer(Tick, null, TIMER_INTERVAL_MS, TIMER_INTERVAL_MS);
            worker = new Thread(Run);
            worker.IsBackground = true;
            worker.Name = "XRC " + NetworkId + "-" + SiteId;
            worker.Start();
        }

        /// <summary>
        /// Stops for good: no more connects and no more events. It does not wait for the worker,
        /// which may be inside a handler waiting for a lock the caller holds.
        /// </summary>
        public void Stop()
        {
            TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_REG, "XRC Site:{0}-{1} stopped", NetworkId, SiteId);
            stopped = true;
            stopEvent.Set();
            if (timer != null)
            {
                timer.Dispose();
            }
            CloseLink();
            lock (transactions)
            {
                transactions.Clear();
            }
        }

        public XrcTcTrans GetTransaction()
        {
            return new XrcTcTrans(this);
        }

        /// <summary>
        /// Throws when the link is down.
        /// </summary>
        public void Send(XrcTcMsg msg)
        {
            NetworkStream str = stream;
            if (str == null)
            {
                throw new IOException(String.Format("XRC Site:{0}-{1} link is down", NetworkId, SiteId));
            }
            if (msg is XrcTcKeepAlive == false)
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "XRC Send:{0} Site:{1}-{2}", msg, NetworkId, SiteId);
            }
            lock (sendLock)
            {
                msg.Encode(str);
                lastSent = clock.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// Closes the current link; the worker sees the loss and connects again unless stopped.
        /// </summary>
        public void DropLink(string reason)
        {
            TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_REG, "XRC Site:{0}-{1} closing link: {2}", NetworkId, SiteId, reason);
            CloseLink();
        }

        private void CloseLink()
        {
            lock (linkLock)
            {
                if (client != null)
                {
                    try
                    {
                        client.Client.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                        // Not connected yet; Close below ends the attempt.
                    }
                    client.Close();
                    client = null;
                }
            }
        }

        private void Open(XrcTcTrans trans)
        {
            lock (transactions)
            {
                trans.Deadline = clock.ElapsedMilliseconds + TRANSACTION_TIMEOUT_MS;
                transactions[trans.Id] = trans;
            }
        }

        private void Run()
        {
            while (!stopped)
            {
                TcpClient tcp = new TcpClient();
                lock (linkLock)
                {
                    if (stopped)
                    {
                        break;
                    }
                    client = tcp;
                }
                bool wasUp = false;
                try
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_REG, "XRC Site:{0}-{1} connecting to {2}:{3}", NetworkId, SiteId, Host, Port);
                    tcp.Connect(Host, Port);
                    // A site that stops reading counts as a dead link for writes too.
                    tcp.SendTimeout = DEAD_LINK_TIMEOUT_MS;
                    lastSent = lastReceived = clock.ElapsedMilliseconds;
                    NetworkStream str = tcp.GetStream();
                    stream = str;
                    wasUp = true;
                    TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_REG, "XRC Site:{0}-{1} link up", NetworkId, SiteId);
                    if (!stopped)
                    {
                        RaiseEach(OnLink, "link", this, true);
                    }
                    while (!stopped)
                    {
                        XrcTcMsg msg = ReadMessage(str);
                        lastReceived = clock.ElapsedMilliseconds;
                        if (msg != null)
                        {
                            Dispatch(msg);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (!stopped)
                    {
                        TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_REG, "XRC Site:{0}-{1} {2}: {3}", NetworkId, SiteId, wasUp ? "link lost" : "connect failed", e.Message);
                    }
                }
                stream = null;
                CloseLink();
                if (stopped)
                {
                    break;
                }
                RaiseEach(OnLink, "link", this, false);
                stopEvent.WaitOne(RECONNECT_DELAY_MS);
            }
        }

        /// <summary>
        /// Reads one whole frame. A bad body CRC, an unknown opcode or a body that does not decode
        /// drops the frame (null); a bad header CRC throws, since the frame's length cannot be
        /// trusted and the stream is out of step.
        /// </summary>
        private XrcTcMsg ReadMessage(Stream str)
        {
            byte[] header = new byte[XrcTcMsg.HEADER_LEN];
            ReadFully(str, header, 0, header.Length);
            if (ByteShift.GetCrc16CCITT(header, 0, XrcTcMsg.HEADER_LEN - 2) != XrcTcMsg.GetHeaderCrc(header))
            {
                throw new InvalidDataException("bad header CRC");
            }
            uint len = XrcTcMsg.GetLen(header);
            if (len > MAX_BODY_LEN)
            {
                throw new InvalidDataException(String.Format("body length {0} too large", len));
            }

            byte[] frame = header;
            if (len > 0)
            {
                frame = new byte[XrcTcMsg.HEADER_LEN + len + 2];
                Array.Copy(header, frame, header.Length);
                ReadFully(str, frame, header.Length, (int)len + 2);
                int bodyCrc = ByteShift.GetUshort(frame, frame.Length - 2);
                if (ByteShift.GetCrc16CCITT(frame, XrcTcMsg.HEADER_LEN, len) != bodyCrc)
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "XRC Site:{0}-{1} dropped frame: bad body CRC", NetworkId, SiteId);
                    return null;
                }
            }

            XrcTcMsgOpCode opCode = XrcTcMsg.GetOpCode(frame);
            Type type;
            if (XrcTcMsg.OpCode2Type.TryGetValue(opCode, out type) == false)
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "XRC Site:{0}-{1} dropped frame: unknown opcode 0x{2:X2}", NetworkId, SiteId, (int)opCode);
                return null;
            }
            try
            {
                XrcTcMsg msg = (XrcTcMsg)Activator.CreateInstance(type);
                // Decode starts after the opcode.
                msg.Decode(new MemoryStream(frame, 2, frame.Length - 2));
                return msg;
            }
            catch (Exception e)
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "XRC Site:{0}-{1} dropped frame {2}: {3}", NetworkId, SiteId, opCode, e.Message);
                return null;
            }
        }

        private static void ReadFully(Stream str, byte[] buf, int offset, int count)
        {
            while (count > 0)
            {
                int n = str.Read(buf, offset, count);
                if (n <= 0)
                {
                    throw new EndOfStreamException("closed by the site");
                }
                offset += n;
                count -= n;
            }
        }

        /// <summary>
        /// A message whose MessageId belongs to an open transaction goes to it: an ACK is an
        /// intermediate reply (Waiting, the deadline starts again), anything else ends it
        /// (Complete). Every other message goes to OnMessage.
        /// </summary>
        private void Dispatch(XrcTcMsg msg)
        {
            XrcTcTrans trans;
            XrcTcTransResult result = XrcTcTransResult.Complete;
            lock (transactions)
            {
                string id = ByteShift.PrintByteArray(msg.MessageId);
                if (transactions.TryGetValue(id, out trans))
                {
                    if (msg is XrcTcAck)
                    {
                        result = XrcTcTransResult.Waiting;
                        trans.Deadline = clock.ElapsedMilliseconds + TRANSACTION_TIMEOUT_MS;
                    }
                    else
                    {
                        transactions.Remove(id);
                    }
                }
            }

            if (trans != null)
            {
                trans.Raise(msg, result);
            }
            else
            {
                RaiseEach(OnMessage, "message", this, msg);
            }
        }

        private void Tick(object state)
        {
            if (Monitor.TryEnter(tickLock) == false)
            {
                return;
            }
            try
            {
                long now = clock.ElapsedMilliseconds;
                if (IsLinkUp && !stopped)
                {
                    if (now - lastReceived >= DEAD_LINK_TIMEOUT_MS)
                    {
                        DropLink("nothing received for " + DEAD_LINK_TIMEOUT_MS + " ms");
                    }
                    else if (now - lastSent >= KEEP_ALIVE_INTERVAL_MS)
                    {
                        try
                        {
                            Send(new XrcTcKeepAlive());
                        }
                        catch (Exception e)
                        {
                            DropLink("keep-alive failed: " + e.Message);
                        }
                    }
                }

                List<XrcTcTrans> expired = new List<XrcTcTrans>();
                lock (transactions)
                {
                    foreach (XrcTcTrans trans in transactions.Values)
                    {
                        if (now >= trans.Deadline)
                        {
                            expired.Add(trans);
                        }
                    }
                    expired.ForEach(item => transactions.Remove(item.Id));
                }
                foreach (XrcTcTrans trans in expired)
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "XRC transaction timed out: {0}", trans);
                    trans.Raise(null, XrcTcTransResult.Timeout);
                }
            }
            finally
            {
                Monitor.Exit(tickLock);
            }
        }

        /// <summary>
        /// Calls each handler on its own, so one that throws neither stops the others nor ends the
        /// link.
        /// </summary>
        internal static void RaiseEach(Delegate handlers, string what, params object[] args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "XRC {0} handler failed: {1}", what, e.InnerException);
                }
            }
        }
    }
}
