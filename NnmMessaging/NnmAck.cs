namespace NnmMessaging {
    /// <summary>
    /// A request was carried out; MessageId is the request's.
    /// </summary>
    public class NnmAck : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.Ack;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// A request was refused; MessageId is the request's, NakReasonCode says why (0 when no
    /// reason is given).
    /// </summary>
    public class NnmNak : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.Nak;

        public class NakReason {
            public const int BadAuth = 1;
            public const int Invalid = 2;
            public const int InUse = 3;
            public const int NoRecords = 4;
        }

        public int NakReasonCode = 0;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
