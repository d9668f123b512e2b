/*
 * Acknowledgement message whose body, after the base header, is one 2-byte unsigned op code,
 * written and read in the same little-endian order by the paired Encode and Decode.
 */
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// Acknowledgement. RespOpCode names the op code of the request being acknowledged.
    /// </summary>
    public class XssAck : TorririxStreamingServerMessage
    {
        public const int OP_CODE = XSS_ACK;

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
            // Op codes are ints elsewhere, so only values that fit in 16 bits can be carried here.
            bw.Write(RespOpCode);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            RespOpCode = br.ReadUInt16();
        }
    }
}
