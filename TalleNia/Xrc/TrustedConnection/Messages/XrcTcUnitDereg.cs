using System;
using System.IO;
using System.Text;
using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// A unit has left the site. Body: the unit, then its 64-bit timestamp (sent as its unsigned
    /// bit pattern, as in XrcTcSuReg).
    /// </summary>
    public class XrcTcUnitDereg : XrcTcMsg
    {
        public TorririxUnit Unit = new TorririxUnit();
        public Int64 Timestamp;

        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.UnitDereg; }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            Unit.Encode(str);
            ByteShift.PutUlong((ulong)Timestamp, str);
            return str.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Unit.Decode(str);
            Timestamp = (Int64)ByteShift.GetUlong(str);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Timestamp);
            sb.Append(" ");
            sb.Append(Unit.ToString());
            return sb.ToString();
        }
    }
}
