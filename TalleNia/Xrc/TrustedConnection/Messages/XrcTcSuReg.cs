/*
 * Carries one unit's registration with its group memberships. The body is the unit, a 64-bit
 * timestamp, a 16-bit group count and then each group unit. EncodeBody writes these fields and
 * Decode reads them back in the same order after the base header fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public class XrcTcSuReg:XrcTcMsg
    {
        public TorririxUnit Su = new TorririxUnit();
        public List<TorririxUnit> GroupList = new List<TorririxUnit>();
        public Int64 Timestamp;

        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.SuReg; }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            Su.Encode(str);
            ByteShift.PutUlong((ulong)Timestamp, str);
            // The count goes out as 16 bits, so only lists of up to 65535 groups can be read back
            // in full.
            ByteShift.PutUshort((ushort)GroupList.Count, str);

            foreach (TorririxUnit group in GroupList)
            {
                group.Encode(str);
            }
            return str.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Su.Decode(str);
            Timestamp = (Int64)ByteShift.GetUlong(str);
            int groupCount = ByteShift.GetUshort(str);

            for (int i = 0; i < groupCount; i++)
            {
                TorririxUnit group = new TorririxUnit();
                group.Decode(str);
                GroupList.Add(group);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Timestamp);
            sb.Append(" ");
            sb.Append(Su.ToString());
            sb.Append("-");

            foreach (TorririxUnit group in GroupList)
            {
                sb.Append(group.ToString());
                sb.Append(",");
            }
            // Removes the comma after the last group, and with no groups it removes the dash
            // instead, so "5 X-" becomes "5 X".
            sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }
    }
}
