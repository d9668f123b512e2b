using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// Event message. Encode writes a 1-byte event type and then the 16-byte server id.
    /// </summary>
    public class XssEvent : TorririxStreamingServerMessage
    {
        #region Public members
        public const int OP_CODE = XSS_SERVER_EVENT;

        public byte[] ServerId = new byte[16];

        XssEventType _EventType;

        public XssEventType EventType
        {
            get { return _EventType; }
            set { _EventType = value; }
        }

        public override int OpCode
        {
            get
            {
                return OP_CODE;
            }
        }

        #endregion

        #region public operators
        public override void Encode(BinaryWriter bw)
        {
            base.Encode(bw);
            // Only the low byte of the event type is sent.
            bw.BaseStream.WriteByte((byte)this.EventType);
            bw.BaseStream.Write(this.ServerId, 0, this.ServerId.Length);
        }

        /// <summary>
        /// This does not override the base reader-based Decode. It reads no event-type byte: the
        /// caller has read the message id and the type before it.
        /// </summary>
        public virtual void Decode(int messageId, BinaryReader br)
        {
            base.Decode(messageId);
            ServerId = br.ReadBytes(ServerId.Length);
        }
        #endregion
    }
}
