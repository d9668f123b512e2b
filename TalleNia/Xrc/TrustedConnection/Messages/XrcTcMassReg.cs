/*
 * Carries a batch of unit registrations, each a unit paired with a 64-bit timestamp. The body is a
 * 32-bit record count followed by the records, each encoded as the unit and then the timestamp,
 * and the base message builds the header and length around this body. Before reading any records,
 * Decode checks the count against the header length and, on seekable streams, against the bytes
 * left.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public class TorririxRegRecord
    {
        public TorririxUnit Unit = new TorririxUnit();
        public Int64 Timestamp;

        public void Encode(Stream str)
        {
            Unit.Encode(str);
            // The signed timestamp travels as its unsigned 64-bit bit pattern and is cast back in
            // Decode, so negative values survive the round trip.
            ByteShift.PutUlong((ulong)Timestamp, str);
        }

        public void Decode(Stream str)
        {
            Unit.Decode(str);
            Timestamp = (Int64)ByteShift.GetUlong(str);
        }

        public override string ToString()
        {
            return String.Format("{0} {1}", Timestamp,Unit.ToString());
        }
    }

    public class XrcTcMassReg:XrcTcMsg
    {
        public List<TorririxRegRecord> RegisteredIds = new List<TorririxRegRecord>();
        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.MassReg; }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            
            ByteShift.PutUint((uint)RegisteredIds.Count, str);

            foreach (TorririxRegRecord reg in RegisteredIds)
            {
                reg.Encode(str);
            }
            return str.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            uint count = ByteShift.GetUint(str);

            //Each record carries at least its 8 byte timestamp, so the count cannot exceed what the body holds
            if ((ulong)count * 8 > Len)
            {
                throw new InvalidDataException(String.Format("Record count {0} exceeds body length {1}", count, Len));
            }

            // This check applies only when the stream can report its length, so a count of 10
            // needs at least 80 bytes left after the count.
            if (str.CanSeek && (long)count * 8 > str.Length - str.Position)
            {
                throw new InvalidDataException(String.Format("Record count {0} exceeds remaining data", count));
            }

            for (int i = 0; i < count; i++)
            {
                TorririxRegRecord reg = new TorririxRegRecord();
                reg.Decode(str);
                RegisteredIds.Add(reg);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (TorririxRegRecord reg in RegisteredIds)
            {
                sb.AppendFormat("[{0}],", reg.ToString());
            }

            // Drops the trailing comma to give a form like [a],[b], and an empty list yields an
            // empty string.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }
    }
}
