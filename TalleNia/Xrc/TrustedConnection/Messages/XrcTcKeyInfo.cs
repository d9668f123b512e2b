/*
 * KeyInfo trusted-connection message carrying a radio unit and its key state. The body is the
 * radio's encoding followed by one byte for KeyState. Decode reads the base part, then the radio,
 * then that byte, so the two methods must keep the same field order.
 */
using System.IO;
using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public class XrcTcKeyInfo : XrcTcMsg
    {

        public KeyType KeyState { get; set; }
        public TorririxUnit Radio = new TorririxUnit();

        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.KeyInfo;
            }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream msg = new MemoryStream();
            Radio.Encode(msg);
            // The key state is sent as a single byte cast from the enum.
            msg.WriteByte((byte)KeyState);
            return msg.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Radio.Decode(str);
            KeyState = (KeyType)str.ReadByte();
        }


    }
}
