/*
 * Carries the digits a radio dialled over the trusted link. EncodeBody writes the radio's unit
 * encoding and then the digits as an XRC string, and Decode reads them back in that same order
 * after the base fields.
 */
using System;
using System.IO;
using System.Text;
using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Digits dialled by a radio. Body: the radio, then the digits as an XRC string.
    /// </summary>
    public class XrcTcDialString : XrcTcMsg
    {
        public TorririxUnit From = new TorririxUnit();
        /// <summary>
        /// Defaults to empty, so a message whose digits were never set still encodes a string.
        /// </summary>
        public string DialString { get; set; } = String.Empty;

        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.DialString;
            }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream msg = new MemoryStream();
            From.Encode(msg);
            ByteShift.PutXrcString(DialString, msg);
            return msg.ToArray();
        }

        /// <summary>
        /// The base fields come first because the stream starts right after the opcode. The radio
        /// must be read before the digits, as EncodeBody writes them.
        /// </summary>
        public override void Decode(Stream str)
        {
            base.Decode(str);
            From.Decode(str);
            DialString = ByteShift.GetXrcString(str);
        }

        public override string ToString()
        {
            StringBuilder statusString = new StringBuilder();
            statusString.Append("XRC TC DIAL STRING ");
            statusString.Append(base.ToString());
            statusString.Append(" From:");
            statusString.Append(From.ToString());
            statusString.Append(" Dial String:");
            statusString.Append(DialString);
            return statusString.ToString();
        }
    }
}
