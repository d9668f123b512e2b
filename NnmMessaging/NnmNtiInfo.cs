namespace NnmMessaging {
    public class NnmNtiInfoReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.NtiInfoRequest;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// The box's packed version and version type, its key (serial) and its count of reboots.
    /// </summary>
    public class NnmNtiInfoResp : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.NtiInfoResp;

        public long NtiVersion = 0;
        public int NtiVersionTypeNum = 0;
        public string NtiKey = "";
        public long NtiReboots = 0;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
