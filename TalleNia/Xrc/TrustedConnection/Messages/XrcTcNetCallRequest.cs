using System.IO;
using System.Text;
using TalleNia.Xrc.TrustedConnection;
using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// NetCallRequest message carrying a radio unit and a port.
    /// </summary>
    public class XrcTcNetCallRequest : XrcTcMsg
    {
        public TorririxConfigurationLib.TorririxUnit Radio = new TorririxConfigurationLib.TorririxUnit();
        public int Port { get; set; }

        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.NetCallRequest;
            }
        }

        /// <summary>
        /// The body is the radio's encoding followed by the port as an unsigned 16-bit value
        /// written by ByteShift. Decode reads these in the same order after the base part.
        /// </summary>
        public override byte[] EncodeBody()
        {
            MemoryStream msg = new MemoryStream();
            Radio.Encode(msg);
            // Ports above 65535 are cut to 16 bits by the cast, so 70000 would be sent as 4464.
            ByteShift.PutUshort((ushort)Port, msg);
            return msg.ToArray();
        }

        public override void Decode(System.IO.Stream str)
        {
            base.Decode(str);
            Radio.Decode(str);
            Port = ByteShift.GetUshort(str);
        }

        /// <summary>
        /// The text is built for log lines, in the form "XRC TC NET CALL REQUEST &lt;base&gt;
        /// Radio:&lt;radio&gt; Port:&lt;port&gt;".
        /// </summary>
        public override string ToString()
        {
            StringBuilder statusString = new StringBuilder();
            statusString.Append("XRC TC NET CALL REQUEST ");
            statusString.Append(base.ToString());
            statusString.Append(" Radio:");
            statusString.Append(Radio.ToString());
            statusString.Append(" Port:");
            statusString.Append(Port);
            return statusString.ToString();
        }


    }
}
