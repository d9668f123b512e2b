/*
 * Asks either end to close the network call of one target unit. The body holds only the target's
 * unit encoding, which EncodeBody writes and Decode reads back after the base fields.
 */
using System.IO;
using System.Text;
using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Ends the network call of the target unit; either end may send it. Body: the target unit.
    /// </summary>
    public class XrcTcNetCallDisconnect : XrcTcMsg
    {
        /// <summary>
        /// Starts as an empty unit, so Decode fills it in place and never leaves it null.
        /// </summary>
        public TorririxUnit Target = new TorririxUnit();

        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.NetCallDisconnect;
            }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream msg = new MemoryStream();
            Target.Encode(msg);
            return msg.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Target.Decode(str);
        }

        /// <summary>
        /// This text is what appears in the XRC send debug line for this message.
        /// </summary>
        public override string ToString()
        {
            StringBuilder statusString = new StringBuilder();
            statusString.Append("XRC TC NET CALL DISCONNECT ");
            statusString.Append(base.ToString());
            statusString.Append(" Target:");
            statusString.Append(Target.ToString());
            return statusString.ToString();
        }
    }
}
