/*
 * Reads and sets the box's clock. NnmTimeGet has an empty body and is answered by NnmTimeReturn,
 * while NnmTimeSet sends a new time. Both time strings travel as a 16-bit byte count followed by
 * the bytes, in the first encoding.
 */
namespace NnmMessaging {
    public class NnmTimeGet : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TimeGet;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// The box's UTC time as text, answer to NnmTimeGet.
    /// </summary>
    public class NnmTimeReturn : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TimeReturn;

        public string TimeString = "";

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmTimeSet : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TimeSet;

        /// <summary>
        /// The encoder sends this text as given, without parsing it.
        /// </summary>
        public string TimeString = "";

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
