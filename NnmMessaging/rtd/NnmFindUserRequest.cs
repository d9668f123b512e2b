/*
 * A request message with opcode 168 that carries one user id, set through the constructor or
 * UserId and 0 by default. It dispatches itself to a visitor via Accept.
 */
namespace NnmMessaging.rtd {
    public class NnmFindUserRequest : NtiNetMsg {
        public const int OP_CODE = 168;

        private int userId;

        public int UserId { get { return userId; } set { userId = value; } }

        public NnmFindUserRequest() { }

        public NnmFindUserRequest(int userId) {
            this.userId = userId;
        }

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
