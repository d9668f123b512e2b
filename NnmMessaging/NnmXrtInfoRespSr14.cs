/*
 * Has the same fields as NnmXrtInfoResp, but is sent under opcode 32835 and reaches its own Visit
 * overload.
 */
namespace NnmMessaging {
    public class NnmXrtInfoRespSr14 : NnmXrtInfoResp {
        new public const int OP_CODE = 32835;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
