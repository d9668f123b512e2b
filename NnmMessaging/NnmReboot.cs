/*
 * Three requests with no fields: reboot, clear the event log and fetch the configuration. Each
 * Visit is empty, so each frame's body length is 0. NnmTorririxConfigReturn answers NnmGetConfig.
 */
namespace NnmMessaging {
    public class NnmReboot : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.Reboot;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmEventLogClear : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.EventLogClear;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmGetConfig : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.GetConfig;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
