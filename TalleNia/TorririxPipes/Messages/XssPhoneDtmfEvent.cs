/*
 * Carries one DTMF telephone event over the pipe. After the base event fields, the body is three
 * bytes: the telephone event, the source codec and a flags byte. Encode and Decode walk these
 * bytes in the same order, so a new field must be added at the same position in both.
 */
using System;
using System.IO;
using TorririxConfigurationLib;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssPhoneDtmfEvent : XssEvent
    {
        public const XssEventType EVENT_TYPE = XssEventType.PhoneDtmf;
        /// <summary>
        /// Bit 0 of the flags byte is the only bit this class sets or reads, and Decode ignores all
        /// other bits.
        /// </summary>
        const int FLAGS_END = 0x01;

        XssTelephoneEvents telephoneEvent;
        /// <summary>
        /// Byte
        /// </summary>
        public XssTelephoneEvents TelephoneEvent
        {
            get { return telephoneEvent; }
            set { telephoneEvent = value; }
        }

        XssCodecType sourceCodec;
        /// <summary>
        /// Byte
        /// </summary>
        public XssCodecType SourceCodec
        {
            get { return sourceCodec; }
            set { sourceCodec = value; }
        }

        bool end;
        /// <summary>
        /// when true this dtmf digit has ended
        /// Byte - Flags
        /// </summary>
        public bool End
        {
            get { return end; }
            set { end = value; }
        }

        public XssPhoneDtmfEvent()
        {
            this.EventType = XssEventType.PhoneDtmf;
        }

        public override void Encode(BinaryWriter bw)
        {
            base.Encode(bw);
            bw.BaseStream.WriteByte((byte)TelephoneEvent);
            bw.BaseStream.WriteByte((byte)SourceCodec);
            byte flags = 0;
            if (End)            flags |= FLAGS_END;

            bw.BaseStream.WriteByte(flags);
        }

        public override void Decode(int messageId, BinaryReader br)
        {
            base.Decode(messageId, br);
            TelephoneEvent = (XssTelephoneEvents)br.ReadByte();
            SourceCodec = (XssCodecType)br.ReadByte();
            // A set bit 0 means ended whatever the other bits hold, so a flags byte of 0x03 gives
            // End true.
            int flags = br.ReadByte();
            End = (flags & FLAGS_END) > 0;
        }

    }
}
