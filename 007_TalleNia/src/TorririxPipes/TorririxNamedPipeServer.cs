using System;
using TalleNia.TorririxPipes.Messages;

namespace TalleNia.TorririxPipes
{
    /// <summary>
    /// The pipe to the streaming server. Declared with the members the code calls; the [start]
    /// issue writes it.
    /// </summary>
    public class TorririxNamedPipeServer
    {
        public enum TransactionState
        {
            Done,
            Timeout
        }

        public delegate void DataHandler(TorririxStreamingServerMessage msg);

        public event DataHandler OnData;

        private static TorririxNamedPipeServer instance;

        public static TorririxNamedPipeServer GetInstance()
        {
            return instance ?? (instance = new TorririxNamedPipeServer());
        }

        public void Start()
        {
            throw new NotImplementedException("The [start] issue writes the streaming server pipe.");
        }

        public void ShutDown()
        {
            throw new NotImplementedException("The [start] issue writes the streaming server pipe.");
        }

        public void Send(TorririxStreamingServerMessage msg)
        {
            throw new NotImplementedException("The [start] issue writes the streaming server pipe.");
        }

        public TorririxNpsTransaction GetTransaction()
        {
            throw new NotImplementedException("The [start] issue writes the streaming server pipe.");
        }

        public class TorririxNpsTransaction
        {
            public delegate void StateChangeHandler(TransactionState state, TorririxNpsTransaction sender);

            public event StateChangeHandler OnStateChange;

            public Func<TorririxStreamingServerMessage, bool> CustomMsgValidation;

            public TorririxStreamingServerMessage Received;

            public int TimeoutMs { get; set; }

            public void Send(TorririxStreamingServerMessage msg)
            {
                throw new NotImplementedException("The [start] issue writes the streaming server pipe.");
            }

            public void SendWait(TorririxStreamingServerMessage msg)
            {
                throw new NotImplementedException("The [start] issue writes the streaming server pipe.");
            }
        }
    }
}
