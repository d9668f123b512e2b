/*
 * Records a repeater connecting or disconnecting as a log event of type 2, with the repeater
 * number, slot, IP address and port. EncodeBody and DecodeBody write and read these fields in one
 * fixed order. Details renders them as localized text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Trident;
using System.IO;

namespace NnmMessaging.EventLog {
    public class NtiRepeaterEvent : NtiEvent {
        public const int EV_TYPE = 2;

        public bool IsConnected = false;
        public long RepeaterNo = 0;
        public int SlotNo = 0;
        public String IpAddress = "";
        public int Port = 0;

        public NtiRepeaterEvent() { }

        public override string Details {
            get {
                String newIpAddr = IpAddress;
                if (IpAddress.Length > 0) {
                    // Drops the first character of a non-empty address for display only, since the
                    // stored and encoded value keeps it. The length check keeps Remove from
                    // throwing on an empty string.
                    newIpAddr = IpAddress.Remove(0, 1);
                }
                return String.Format(Translator.Lang.GetString("@NtiRepeaterEvent_KEY_1"),
                    IsConnected ? Translator.Lang.GetString("@NtiRepeaterEvent_KEY_2") : Translator.Lang.GetString("@NtiRepeaterEvent_KEY_3"),
                    RepeaterNo, SlotNo, newIpAddr, Port);
            }
        }

        /// <summary>
        /// Body layout is one flag byte (1 connected, 0 not), a four-byte repeater number, one slot
        /// byte, the address string, then a two-byte port. DecodeBody must read in exactly this
        /// order.
        /// </summary>
        public override void EncodeBody(Stream os) {
            os.WriteByte((byte)(IsConnected ? 1 : 0));
            ByteShift.PutUint32(RepeaterNo, os);
            // Only the low eight bits of SlotNo are written, so slot 300 decodes as 44.
            os.WriteByte((byte)SlotNo);

            StringByteShift.PutString(IpAddress, os);
            ByteShift.PutUint16(Port, os);
        }

        public override void DecodeBody(Stream ios) {
            // Any nonzero byte decodes as connected.
            IsConnected = ios.ReadByte() != 0;
            RepeaterNo = ByteShift.GetUint32(ios);
            SlotNo = ios.ReadByte();
            IpAddress = StringByteShift.GetString(ios);
            Port = ByteShift.GetUint16(ios);
        }

        public override int EventType {
            get { return NtiRepeaterEvent.EV_TYPE; }
        }

        public override String Title {
            get { return Translator.Lang.GetString("@NtiRepeaterEvent_KEY_4"); }
        }

    }
}
