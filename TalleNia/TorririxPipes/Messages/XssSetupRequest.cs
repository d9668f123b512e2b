/*
 * Shared base for the setup requests. All of them send op code XSS_SETUP_REQ and write one
 * server-type byte right after the base header. Each subclass constructor sets that byte to its
 * own value, and each subclass Encode calls this Encode first and then appends its own fields.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    public abstract class XssSetupRequest : TorririxStreamingServerMessage
    {
        public const int OP_CODE = XSS_SETUP_REQ;

        public override int OpCode
        {
            get
            {
                return OP_CODE;
            }
        }

        private byte _ServerType = 0;

        public byte ServerType
        {
            get { return _ServerType; }
            set { _ServerType = value; }
        }

        #region Operator Overrides

        public override void Encode(BinaryWriter bw)
        {
            base.Encode(bw);
            bw.Write(ServerType);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            ServerType = br.ReadByte();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append(" Server Type:");
            // Prints the byte as a number, not as an enum name.
            sb.Append(ServerType);

            return sb.ToString();
        }

        #endregion
    }
}
