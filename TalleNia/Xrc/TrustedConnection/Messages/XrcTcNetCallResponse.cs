/*
 * Answers a network call request. The body holds the source unit, the target unit, one result byte
 * and a 16-bit port, which EncodeBody writes and Decode reads in that order after the base fields.
 * Because the response reuses the request's MessageId, the receiving server hands it to that
 * request's open transaction, if there is one.
 */
using System.IO;
using System.Text;
using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Answer to XrcTcNetCallRequest. It carries the request's MessageId, so the asking end can
    /// match it. Body: source unit, target unit, one byte of result, 16-bit port.
    /// </summary>
    public class XrcTcNetCallResponse : XrcTcMsg
    {
        public TorririxUnit Source = new TorririxUnit();
        public TorririxUnit Target = new TorririxUnit();
        public TcCallRequestResultCode Result { get; set; }
        /// <summary>
        /// Only 16 bits are sent. EncodeBody casts this value to ushort, so 70000 goes out as 4464,
        /// and a negative value wraps around as well.
        /// </summary>
        public int Port { get; set; }

        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.NetCallResponse;
            }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream msg = new MemoryStream();
            Source.Encode(msg);
            Target.Encode(msg);
            msg.WriteByte((byte)Result);
            ByteShift.PutUshort((ushort)Port, msg);
            return msg.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Source.Decode(str);
            Target.Decode(str);
            Result = (TcCallRequestResultCode)str.ReadByte();
            Port = ByteShift.GetUshort(str);
        }

        public override string ToString()
        {
            StringBuilder statusString = new StringBuilder();
            statusString.Append("XRC TC NET CALL RESPONSE ");
            statusString.Append(base.ToString());
            statusString.Append(" Source:");
            statusString.Append(Source.ToString());
            statusString.Append(" Target:");
            statusString.Append(Target.ToString());
            statusString.Append(" Result:");
            // Prints the enum name, or a bare number for a byte outside the defined codes.
            statusString.Append(Result);
            statusString.Append(" Port:");
            statusString.Append(Port);
            return statusString.ToString();
        }
    }
}
