/*
 * Negative acknowledgement whose body, after the base header, is a 2-byte unsigned op code. On the
 * wire only its op code, XSS_NAK, sets it apart from an acknowledgement.
 */
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// Negative acknowledgement. It has the same layout as XssAck.
    /// </summary>
    public class XssNak: TorririxStreamingServerMessage
    {
        public const int OP_CODE = XSS_NAK;

        private ushort _RespOpCode;

        public ushort RespOpCode
        {
            get { return _RespOpCode; }
            set { _RespOpCode = value; }
        }

        public override int OpCode
        {
            get { return OP_CODE; }
        }

        public override void Encode(BinaryWriter bw)
        {
            base.Encode(bw);
            bw.Write(RespOpCode);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            RespOpCode = br.ReadUInt16();
        }

    }
}
