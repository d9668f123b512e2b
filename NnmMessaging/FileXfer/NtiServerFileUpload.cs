using System;
using System.IO;
using System.Threading;
using NnmMessaging.Connections;

namespace NnmMessaging.FileXfer {
    /// <summary>
    /// Sends a file to the client on its own thread. The NnmFileXferHeader (file name and size)
    /// answers OrigReq (same MessageId), then NnmFileXferData pieces follow; the transfer is Done
    /// (Successful) when the last piece has gone. A file that cannot be opened answers OrigReq
    /// with Nak Invalid.
    /// </summary>
    public class NtiServerFileUpload : NtiServerFileTransfer {
        private const int PIECE_SIZE = 32768;

        private readonly string path;

        public NtiNetMsg OrigReq { get; set; }

        public NtiServerFileUpload(NtiConnection connection, string path) : base(connection) {
            this.path = path;
        }

        public override void Start() {
            base.Start();
            new Thread(SendFile) { IsBackground = true, Name = "NtiServerFileUpload " + FileTransferId }.Start();
        }

        private void SendFile() {
            int messageId = OrigReq == null ? 0 : OrigReq.MessageId;
            FileStream file;
            try {
                file = File.OpenRead(path);
            } catch (Exception) {
                connection.Send(new NnmNak { MessageId = messageId, NakReasonCode = NnmNak.NakReason.Invalid });
                Done(FileTransferResult.Failed);
                return;
            }
            using (file) {
                try {
                    FileHeader = new NnmFileXferHeader { MessageId = messageId, FileTransferId = FileTransferId, FileName = Path.GetFileName(path), FileSize = file.Length };
                    connection.Send(FileHeader);
                    while (State != FileTransferState.Done) {
                        byte[] piece = new byte[PIECE_SIZE];
                        int length = file.Read(piece, 0, piece.Length);
                        if (length <= 0) {
                            break;
                        }
                        Array.Resize(ref piece, length);
                        connection.Send(new NnmFileXferData { FileTransferId = FileTransferId, Data = piece });
                    }
                } catch (Exception) {
                    connection.Send(new NnmFileXferAbort { FileTransferId = FileTransferId });
                    Done(FileTransferResult.Failed);
                    return;
                }
            }
            Done(FileTransferResult.Successful);
        }
    }
}
