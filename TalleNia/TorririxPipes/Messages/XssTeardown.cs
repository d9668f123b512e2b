/*
 * Teardown request whose body after the base header is only the streaming server id, written raw
 * and read back with ReadBytes.
 */
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssTeardown : TorririxStreamingServerMessage
    {
        #region Public members
        public const int OP_CODE = XSS_TEARDOWN;

        public byte[] StreamingServerId = new byte[16];

        public override int OpCode
        {
            get
            {
                return OP_CODE;
            }
        }

        #endregion

        #region constructors & destructors
        public XssTeardown()
        {
        }

        public XssTeardown(byte[] serverId)
        {
            // Stores the caller's array itself, not a copy, so later changes to that array show up
            // in the message.
            StreamingServerId = serverId;
        }

        #endregion

        #region public operators
        public override void Encode(BinaryWriter bw)
        {
            base.Encode(bw);
            bw.BaseStream.Write(this.StreamingServerId, 0, this.StreamingServerId.Length);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            // Reads as many bytes as the current array holds, so an instance built with a
            // non-16-byte id reads that length.
            StreamingServerId = br.ReadBytes(StreamingServerId.Length);
        }
        #endregion
    }
}
