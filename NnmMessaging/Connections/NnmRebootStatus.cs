using System;

namespace NnmMessaging.Connections {
    /// <summary>
    /// Asks whether the box is rebooting; answered before login too.
    /// </summary>
    public class NnmRebootStatusReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.RebootStatusReq;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmRebootStatusResp : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.RebootStatusResp;

        public bool IsRebooting = false;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Raised when a client asks whether the box is rebooting; the handler sets IsRebooting.
    /// </summary>
    public class NtiRebootStatusRequestEventArg : EventArgs {
        public bool IsRebooting { get; set; }
    }

    /// <summary>
    /// A client logged in (IsConnected true) or a logged-in client's link closed (false).
    /// </summary>
    public class NtiConnectionEventArgs : EventArgs {
        public NtiConnection Connection { get; private set; }
        public bool IsConnected { get; private set; }

        public NtiConnectionEventArgs(NtiConnection connection, bool isConnected) {
            Connection = connection;
            IsConnected = isConnected;
        }
    }
}
