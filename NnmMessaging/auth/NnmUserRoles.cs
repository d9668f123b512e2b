/*
 * Defines the user role messages: a request for the full role list and its response, a save that
 * reuses the response's fields under its own opcode, and a request naming one user whose response
 * gives that user's access level.
 */
namespace NnmMessaging.auth {
    public class NnmUserRolesReqI18N : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.UserRolesReq;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmUserRolesRespI18N : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.UserRolesResp;

        /// <summary>
        /// Starts as an empty role file, not null.
        /// </summary>
        public NtiUserRoleFileI18N UserRoleFile = new NtiUserRoleFileI18N();

        public override int OpCode {
            get { return OP_CODE; }
        }

        /// <summary>
        /// The save message inherits this, so visitors reach it through the Visit overload for the
        /// response type.
        /// </summary>
        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Replaces every user role; the same fields as the response it derives from.
    /// </summary>
    public class NnmUserRolesSaveI18N : NnmUserRolesRespI18N {
        /// <summary>
        /// The new constant hides the response's, and OpCode below must be overridden too, since
        /// the inherited getter would return the response's opcode.
        /// </summary>
        new public const int OP_CODE = NnmOpCode.UserRolesSave;

        public override int OpCode {
            get { return OP_CODE; }
        }
    }

    public class NnmSignedUserRoleReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.SignedUserRoleReq;

        public string userName = "";

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// The access level (NtiUserRoleI18N.UserType) of the user asked about.
    /// </summary>
    public class NnmSignedUserRoleResp : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.SignedUserRoleResp;

        public int AccessUserRole = 0;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
