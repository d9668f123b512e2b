using System;

namespace NnmMessaging.auth {
    /// <summary>
    /// A client's login: its user name and password (the hash a user role keeps). Answered by
    /// NnmLoginToken, or by NnmNak BadAuth when refused.
    /// </summary>
    public class NnmLoginReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.Login;

        public string UserName = "";
        public string Password = "";

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// The token issued at login and the version of the network manager file the box holds.
    /// </summary>
    public class NnmLoginToken : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.LoginToken;

        public string Token = "";
        public long NetworkManagerVersion = 0;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Raised at a login; the handler sets IsAuthorized.
    /// </summary>
    public class NtiAuthRequestEventArgs : EventArgs {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsAuthorized { get; set; }
    }

    /// <summary>
    /// Raised after an authorized login, before the token goes to the client; the handler may
    /// change the token and sets the network manager file version sent with it.
    /// </summary>
    public class NtiOnBeforeTokenEventArgs : EventArgs {
        public long NetworkManagerVersion { get; set; }
        public string TokenToBeIssued { get; set; }
    }
}
