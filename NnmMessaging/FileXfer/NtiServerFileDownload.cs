using System;
using System.IO;
using NnmMessaging.Connections;

namespace NnmMessaging.FileXfer {
    /// <summary>
    /// Receives a file from the client into the given stream. Start sends NnmFileXferReady with
    /// the FileTransferId; the client sends an NnmFileXferHeader (file name and size) and
    /// NnmFileXferData pieces. When FileSize bytes have come the transfer is Done (Successful) and
    /// the box Acks the header's MessageId.
    /// </summary>
    public class NtiServerFileDownload : NtiServerFileTransfer {
        private readonly Stream output;
        private bool headerReceived = false;
        private long received = 0;

        public NtiServerFileDownload(NtiConnection connection, Stream output) : base(connection) {
            this.output = output;
        }

        public override void Start() {
            base.Start();
            connection.Send(new NnmFileXferReady { FileTransferId = FileTransferId });
        }

        internal override void Received(NtiNetMsg msg) {
            base.Received(msg);
            try {
                if (msg is NnmFileXferHeader) {
                    FileHeader = (NnmFileXferHeader)msg;
                    headerReceived = true;
                } else if (msg is NnmFileXferData) {
                    byte[] data = ((NnmFileXferData)msg).Data;
                    output.Write(data, 0, data.Length);
                    received += data.Length;
                }
            } catch (Exception) {
                connection.Send(new NnmFileXferAbort { FileTransferId = FileTransferId });
                Done(FileTransferResult.Failed);
                return;
            }
            if (headerReceived && received >= FileHeader.FileSize && State != FileTransferState.Done) {
                Done(FileTransferResult.Successful);
                connection.Send(new NnmAck { MessageId = FileHeader.MessageId });
            }
        }
    }
}
