/*
 * Requests and replies for the connection state of the configured sites and SIP gateways. Each
 * request has an empty body. Each reply is a 32-bit count followed by one record per entry, whose
 * fields NtiNetMsgVisitor writes in a fixed order. Decoding clears the reply's existing list and
 * fills it with new records.
 */
using System.Collections.Generic;

namespace NnmMessaging.Torririx {
    public class NnmTorririxSiteStatusReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxSiteStatusReq;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Each configured site and whether it is connected.
    /// </summary>
    public class NnmTorririxSiteStatusResp : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxSiteStatusResp;

        /// <summary>
        /// The wire order is SiteNo, Alias, Host, Connected as set by the visitor, not by this
        /// declaration. The implicit parameterless constructor is what lets the decoder build
        /// records.
        /// </summary>
        public class SiteStatusInfo {
            public int SiteNo = 0;
            public string Alias = "";
            public string Host = "";
            public bool Connected = false;
        }

        public List<SiteStatusInfo> SiteStatusList = new List<SiteStatusInfo>();

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    public class NnmTorririxGatewayStatusReq : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxGatewayStatusReq;

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Each configured SIP gateway and whether it is alive.
    /// </summary>
    public class NnmTorririxGatewayStatusResp : NtiNetMsg {
        public const int OP_CODE = NnmOpCode.TorririxGatewayStatusResp;

        public class GatewayStatusInfo {
            public string Alias = "";
            public string Host = "";
            /// <summary>
            /// Port is a full 32-bit int on the wire, not 16 bits.
            /// </summary>
            public int Port = 0;
            public bool Connected = false;
        }

        public List<GatewayStatusInfo> GatewayStatusList = new List<GatewayStatusInfo>();

        public override int OpCode {
            get { return OP_CODE; }
        }

        public override void Accept(INtiNetMsgElementVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
