using System;
using System.Collections.Generic;

namespace NnmMessaging.auth {
    /// <summary>
    /// A user who may log in: name, password hash, when it was last changed, and the user's
    /// access level.
    /// </summary>
    public class NtiUserRoleI18N {
        public string Username = "";
        public string EncryptedPassword = "";
        public DateTime ModifiedDate = DateTime.UtcNow;
        public int UserType = 0;

        public void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Every user role; its visitor encoding is also the file format of TorririxUserRoles.bin.
    /// </summary>
    public class NtiUserRoleFileI18N {
        public LinkedList<NtiUserRoleI18N> UserRoles = new LinkedList<NtiUserRoleI18N>();

        public void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
