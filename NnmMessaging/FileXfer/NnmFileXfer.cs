namespace NnmMessaging.FileXfer {
    /// <summary>
    /// Asks for a file transfer of the given type (NnmOpCode.Torririx...Receive: the client sends a
    /// file; NtifileRequest, ...LogRequest: the box sends one).
    /// </summary>
    public class NnmFileXferReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.FileXferReq;

        public int FileType = 0;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Asks the box to send the file at the given path.
    /// </summary>
    public class NnmFileXferReqPath : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.FileXferReqPath;

        public string FileName = "";

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// A message of one running transfer, named by its FileTransferId.
    /// </summary>
    public abstract class NnmFileXferMsg : NtiNetMsg {
        public int FileTransferId = 0;
    }

    /// <summary>
    /// The box is ready to receive a file as transfer FileTransferId (sent before the Ack of the
    /// NnmFileXferReq).
    /// </summary>
    public class NnmFileXferReady : NnmFileXferMsg {
        public const int OP_CODE = NnmOpCode.FileXferReady;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Starts a file: its name and size in bytes. From the box it answers the request (same
    /// MessageId); when the box receives a file, it Acks the header's MessageId once the whole
    /// file has come.
    /// </summary>
    public class NnmFileXferHeader : NnmFileXferMsg {
        public const int OP_CODE = NnmOpCode.FileXferHeader;

        public string FileName = "";
        public long FileSize = 0;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// The next piece of a file.
    /// </summary>
    public class NnmFileXferData : NnmFileXferMsg {
        public const int OP_CODE = NnmOpCode.FileXferData;

        public byte[] Data = new byte[0];

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Either side breaks a transfer off.
    /// </summary>
    public class NnmFileXferAbort : NnmFileXferMsg {
        public const int OP_CODE = NnmOpCode.FileXferAbort;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
