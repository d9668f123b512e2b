using System;
using System.Threading;
using NnmMessaging.Connections;

namespace NnmMessaging.FileXfer {
    public enum FileTransferState {
        NotStarted,
        InProgress,
        Done
    }

    /// <summary>
    /// How a transfer ended: None until it is Done; Aborted when the other side broke it off,
    /// LinkLost when the connection closed, Failed when the file or stream could not be used here.
    /// </summary>
    public enum FileTransferResult {
        None,
        Successful,
        Aborted,
        LinkLost,
        Failed
    }

    public class OnFileTransferStateArgs : EventArgs {
        public FileTransferState State { get; private set; }
        public NtiServerFileTransfer Transfer { get; private set; }

        public OnFileTransferStateArgs(FileTransferState state, NtiServerFileTransfer transfer) {
            State = state;
            Transfer = transfer;
        }
    }

    /// <summary>
    /// A file going to or coming from a client, named on the link by FileTransferId. It ends once,
    /// with State Done and a TransferResult.
    /// </summary>
    public abstract class NtiServerFileTransfer {
        private static int lastFileTransferId = 0;

        protected readonly NtiConnection connection;
        private readonly object stateLock = new object();

        public event EventHandler<OnFileTransferStateArgs> OnFileTransferState;

        public int FileTransferId { get; private set; }
        public FileTransferState State { get; private set; }
        public FileTransferResult TransferResult { get; private set; }
        public NnmFileXferHeader FileHeader { get; protected set; }

        protected NtiServerFileTransfer(NtiConnection connection) {
            this.connection = connection;
            FileTransferId = Interlocked.Increment(ref lastFileTransferId);
            FileHeader = new NnmFileXferHeader { FileTransferId = FileTransferId };
        }

        public virtual void Start() {
            State = FileTransferState.InProgress;
            Raise(State);
            if (!connection.AddTransfer(this)) {
                Done(FileTransferResult.LinkLost);
            }
        }

        internal void Done(FileTransferResult result) {
            lock (stateLock) {
                if (State == FileTransferState.Done) {
                    return;
                }
                TransferResult = result;
                State = FileTransferState.Done;
            }
            connection.RemoveTransfer(this);
            Raise(FileTransferState.Done);
        }

        /// <summary>
        /// A message of this transfer from the client.
        /// </summary>
        internal virtual void Received(NtiNetMsg msg) {
            if (msg is NnmFileXferAbort) {
                Done(FileTransferResult.Aborted);
            }
        }

        private void Raise(FileTransferState state) {
            EventHandler<OnFileTransferStateArgs> handler = OnFileTransferState;
            if (handler != null) {
                handler(this, new OnFileTransferStateArgs(state, this));
            }
        }
    }
}
