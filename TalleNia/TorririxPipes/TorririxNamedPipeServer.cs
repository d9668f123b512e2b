using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using TalleNia.TorririxPipes.Messages;
using TalleNia.Util;

namespace TalleNia.TorririxPipes
{
    /// <summary>
    /// The pipe to the streaming server. The service is the pipe server; the streaming server
    /// connects to it (and again after each restart of the streaming server).
    /// </summary>
    public class TorririxNamedPipeServer
    {
        /// <summary>
        /// The pipe's name; the streaming server connects to the same name
        /// </summary>
        public const string PIPE_NAME = "TorririxStreamingServer";

        private const int DEFAULT_TIMEOUT_MS = 5000;

        public enum TransactionState
        {
            Done,
            Timeout
        }

        public delegate void DataHandler(TorririxStreamingServerMessage msg);

        /// <summary>
        /// Raised for every message from the streaming server, on the dispatch thread (never on
        /// the pipe's reading thread, so a handler may wait for a reply)
        /// </summary>
        public event DataHandler OnData;

        private static TorririxNamedPipeServer instance;

        private readonly TorririxDebug debug = TorririxDebug.GetInstance();
        private readonly object startLock = new object();
        private readonly object writeLock = new object();
        private readonly List<TorririxNpsTransaction> openTransactions = new List<TorririxNpsTransaction>();
        private NamedPipeServerStream pipe;
        private BlockingCollection<Action> dispatchQueue;
        private volatile bool isRunning = false;
        private int lastMessageId = 0;

        private TorririxNamedPipeServer()
        {
        }

        public static TorririxNamedPipeServer GetInstance()
        {
            return instance ?? (instance = new TorririxNamedPipeServer());
        }

        public void Start()
        {
            lock (startLock)
            {
                if (isRunning) return;
                isRunning = true;
                NamedPipeServerStream serverPipe = pipe = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);
                BlockingCollection<Action> queue = dispatchQueue = new BlockingCollection<Action>();
                new Thread(() => Reader(serverPipe, queue)) { IsBackground = true }.Start();
                new Thread(() => Dispatcher(queue)) { IsBackground = true }.Start();
            }
        }

        public void ShutDown()
        {
            lock (startLock)
            {
                if (!isRunning) return;
                isRunning = false;
                pipe.Dispose();
                dispatchQueue.CompleteAdding();
            }
        }

        /// <summary>
        /// Sends a message without waiting for an answer; a message that cannot be sent is logged
        /// and dropped
        /// </summary>
        public void Send(TorririxStreamingServerMessage msg)
        {
            try
            {
                lock (writeLock)
                {
                    WriteFrame(pipe, msg);
                }
                if (debug[DebugLvl.NPS_MSG]) debug.LogLine(DebugLvl.NPS_MSG, "Sent {0}", msg.ToString());
            }
            catch (Exception e)
            {
                if (debug[DebugLvl.TORRIRIX_WARN]) debug.LogLine(DebugLvl.TORRIRIX_WARN, "Streaming server message not sent ({0}):{1}", e.Message, msg.ToString());
            }
        }

        public TorririxNpsTransaction GetTransaction()
        {
            return new TorririxNpsTransaction(this);
        }

        /// <summary>
        /// Writes one message as one frame. Message-mode pipes are not available on Mono, so the
        /// pipe runs in byte mode and each message is preceded by its length (Int32, little-endian).
        /// </summary>
        public static void WriteFrame(Stream stream, TorririxStreamingServerMessage msg)
        {
            MemoryStream body = new MemoryStream();
            msg.Encode(new BinaryWriter(body));
            MemoryStream frame = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(frame);
            bw.Write((int)body.Length);
            bw.Write(body.ToArray());
            stream.Write(frame.ToArray(), 0, (int)frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads one frame written by WriteFrame: the message's bytes, or null when the pipe has
        /// closed
        /// </summary>
        public static byte[] ReadFrame(Stream stream)
        {
            byte[] length = ReadBytes(stream, 4);
            return length == null ? null : ReadBytes(stream, BitConverter.ToInt32(length, 0));
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] buf = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buf, read, count - read);
                if (n == 0) return null;
            }
            return buf;
        }

        /// <summary>
        /// Takes one streaming server connection after another until the pipe is shut down
        /// </summary>
        private void Reader(NamedPipeServerStream serverPipe, BlockingCollection<Action> queue)
        {
            try
            {
                while (isRunning)
                {
                    serverPipe.WaitForConnection();
                    if (debug[DebugLvl.TORRIRIX_GEN]) debug.LogLine(DebugLvl.TORRIRIX_GEN, "Streaming server connected to the pipe.");
                    byte[] frame;
                    while ((frame = ReadFrame(serverPipe)) != null)
                    {
                        TorririxStreamingServerMessage msg = new XssMessageFactory().ParseMessage(new MemoryStream(frame));
                        if (msg != null)
                        {
                            Receive(msg, queue);
                        }
                    }
                    if (debug[DebugLvl.TORRIRIX_GEN]) debug.LogLine(DebugLvl.TORRIRIX_GEN, "Streaming server left the pipe.");
                    serverPipe.Disconnect();
                }
            }
            catch (Exception e)
            {
                // ShutDown closes the pipe under the reader; anything else is a fault
                if (isRunning) debug.LogLine(DebugLvl.TORRIRIX_ERR, "Streaming server pipe failed:{0}", e);
            }
        }

        /// <summary>
        /// Passes the message through the open transactions, then raises OnData
        /// </summary>
        private void Receive(TorririxStreamingServerMessage msg, BlockingCollection<Action> queue)
        {
            List<TorririxNpsTransaction> accepting;
            lock (openTransactions)
            {
                accepting = openTransactions.FindAll(t => t.Accepts(msg));
            }
            accepting.ForEach(t => t.Complete(TransactionState.Done, msg, queue));
            queue.Add(() =>
            {
                DataHandler handler = OnData;
                if (handler != null) handler(msg);
            });
        }

        private void Dispatcher(BlockingCollection<Action> queue)
        {
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    debug.LogLine(DebugLvl.TORRIRIX_ERR, "Streaming server message handler failed:{0}", e);
                }
            }
        }

        /// <summary>
        /// A request and its answer: the first message with the request's MessageId, or, when
        /// CustomMsgValidation is set, the first message it accepts (Done); none in TimeoutMs
        /// (Timeout)
        /// </summary>
        public class TorririxNpsTransaction
        {
            public delegate void StateChangeHandler(TransactionState state, TorririxNpsTransaction sender);

            public event StateChangeHandler OnStateChange;

            public Func<TorririxStreamingServerMessage, bool> CustomMsgValidation;

            public TorririxStreamingServerMessage Received;

            public int TimeoutMs { get; set; } = DEFAULT_TIMEOUT_MS;

            private readonly TorririxNamedPipeServer server;
            private readonly ManualResetEvent finished = new ManualResetEvent(false);
            private TorririxStreamingServerMessage request;
            private Timer timer;

            internal TorririxNpsTransaction(TorririxNamedPipeServer server)
            {
                this.server = server;
            }

            /// <summary>
            /// Sends the request; OnStateChange tells its end
            /// </summary>
            public void Send(TorririxStreamingServerMessage msg)
            {
                msg.MessageId = Interlocked.Increment(ref server.lastMessageId);
                request = msg;
                lock (server.openTransactions)
                {
                    server.openTransactions.Add(this);
                }
                timer = new Timer(state => Complete(TransactionState.Timeout, null, null), null, TimeoutMs, Timeout.Infinite);
                server.Send(msg);
            }

            /// <summary>
            /// Sends the request and blocks until it is Done or has timed out
            /// </summary>
            public void SendWait(TorririxStreamingServerMessage msg)
            {
                Send(msg);
                finished.WaitOne();
            }

            internal bool Accepts(TorririxStreamingServerMessage msg)
            {
                return CustomMsgValidation != null ? CustomMsgValidation(msg) : msg.MessageId == request.MessageId;
            }

            /// <summary>
            /// Ends the transaction once: a Done is told on the dispatch thread, a Timeout on the
            /// timer's
            /// </summary>
            internal void Complete(TransactionState state, TorririxStreamingServerMessage msg, BlockingCollection<Action> queue)
            {
                lock (server.openTransactions)
                {
                    if (!server.openTransactions.Remove(this)) return;
                }
                if (timer != null) timer.Dispose();
                Received = msg;
                finished.Set();
                Action tell = () =>
                {
                    StateChangeHandler handler = OnStateChange;
                    if (handler != null) handler(state, this);
                };
                if (queue != null) queue.Add(tell); else tell();
            }
        }
    }
}
