using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Base for trusted-link messages. The header is a 16-bit opcode, a 128-bit message id, a
    /// 16-bit sender, a 32-bit body length and a 16-bit CRC, for 2+16+2+4+2 = 26 bytes. An optional
    /// body and its 16-bit CRC follow.
    /// </summary>
    public abstract class XrcTcMsg
    {
        public const int HEADER_LEN = 26;

        //Dictionary to automate parsing 
        public static Dictionary<XrcTcMsgOpCode, Type> OpCode2Type = new Dictionary<XrcTcMsgOpCode, Type>()
        {
            {XrcTcMsgOpCode.RegistrationRequest, typeof(XrcTcRegReq)},
            {XrcTcMsgOpCode.RegistrationResponse, typeof(XrcTcRegResp)},
            {XrcTcMsgOpCode.KeepAlive, typeof(XrcTcKeepAlive)},
            {XrcTcMsgOpCode.WatchSuReg, typeof(XrcTcWatchReg)},
            {XrcTcMsgOpCode.SuReg, typeof(XrcTcSuReg)},
            {XrcTcMsgOpCode.WatchCall, typeof(XrcTcWatchCall)},
            {XrcTcMsgOpCode.CallInfo, typeof(XrcTcCallInfo)},
            {XrcTcMsgOpCode.KeyInfo, typeof(XrcTcKeyInfo)},
            {XrcTcMsgOpCode.NetCallRequest, typeof(XrcTcNetCallRequest)},
            {XrcTcMsgOpCode.NetCallResponse, typeof(XrcTcNetCallResponse)},
            {XrcTcMsgOpCode.NetCallDisconnect, typeof(XrcTcNetCallDisconnect)},
            {XrcTcMsgOpCode.UnitDereg, typeof(XrcTcUnitDereg)},
            {XrcTcMsgOpCode.MassReg, typeof(XrcTcMassReg)},
            {XrcTcMsgOpCode.FirstVoiceSeen, typeof(XrcTcFirstVoiceSeen)},
            {XrcTcMsgOpCode.DialString, typeof(XrcTcDialString)},
            {XrcTcMsgOpCode.ACK, typeof(XrcTcAck)},
            {XrcTcMsgOpCode.NAK, typeof(XrcTcNak)}
        };

        /// <summary>
        /// Each instance gets a fresh 16-byte id. Decode reads as many bytes as it holds, so the
        /// array must stay 16 bytes long.
        /// </summary>
        public byte[] MessageId = Guid.NewGuid().ToByteArray();
        public abstract XrcTcMsgOpCode OpCode { get; }
        int fromId;
        /// <summary>
        /// 2 bytes
        /// </summary>
        public int FromId
        {
            get { return fromId; }
            set { fromId = value; }
        }

        uint len;
        /// <summary>
        /// 32 bits (4 Bytes)
        /// </summary>
        public uint Len
        {
            get { return len; }
            set { len = value; }
        }

        int headerCrc;
        public int HeaderCrc
        {
            get { return headerCrc; }
            set { headerCrc = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" OP CODE:");
            sb.AppendFormat("0x{0:X2}", (int)OpCode);
            sb.Append(" From:");
            sb.Append(FromId);
            sb.Append(" MsgId:");
            sb.Append(ByteShift.PrintByteArray(MessageId));

            return sb.ToString();
        }

        /// <summary>
        /// Len is set from the encoded body before the header is built, because the header CRC
        /// covers the length.
        /// </summary>
        public void Encode(Stream str)
        {
            int crc = 0;
            byte[] body = this.EncodeBody();
            if (body == null)
            {
                // A null or empty body gives Len 0. Then neither a body nor a body CRC is written.
                this.Len = 0;
            }
            else
            {
                this.Len = (uint)body.Length;
            }

            //Write the Header first to get the Header CRC
            MemoryStream headerStream = new MemoryStream();
            //16 Bit OpCode
            ByteShift.PutUshort((ushort)OpCode, headerStream);
            //128 Bit Message Id
            headerStream.Write(MessageId, 0, MessageId.Length);
            //16 Bit From Id
            ByteShift.PutUshort((ushort)FromId, headerStream);
            //32 Bit Body Length
            ByteShift.PutUint(Len, headerStream);
            //Calculate CRC for the header.  Send the Crc so it can be verified at the other end
            HeaderCrc = ByteShift.GetCrc16CCITT(headerStream.ToArray(), 0, headerStream.Length);
            //16 Bit CRC over Header
            ByteShift.PutUshort((ushort)HeaderCrc, headerStream);

            //Calculate the Body CRC, then write the body followed by its CRC
            if (this.Len != 0)
            {
                crc = ByteShift.GetCrc16CCITT(body, 0, body.Length);
                headerStream.Write(body, 0, body.Length);
                ByteShift.PutUshort((ushort)crc, headerStream);
            }

            //Write to the output stream.  Use a memory object so we can control that it does not get written
            //in parts.
            str.Write(headerStream.ToArray(), 0, (int)headerStream.Length);
        }

        /// <summary>
        /// Messages without a body leave this null, which encodes a 26-byte header-only message.
        /// </summary>
        public virtual byte[] EncodeBody()
        {
            return null;
        }

        /// <summary>
        /// Reads from the byte after the opcode, so the caller must already have consumed those 2
        /// bytes. Subclasses call this first, then read their body from the same position.
        /// </summary>
        public virtual void Decode(Stream str)
        {
            // ReadBytes reads on until all 16 bytes of the id are in, however the stream splits
            // them.
            MessageId = new BinaryReader(str).ReadBytes(MessageId.Length);

            FromId = ByteShift.GetUshort(str);
            Len = ByteShift.GetUint(str);

            HeaderCrc = ByteShift.GetUshort(str);
        }

        /// <summary>
        /// These peek helpers read from a raw buffer at fixed header offsets: opcode at 0, length
        /// at 20 and CRC at 24. The buffer must hold at least the full 26-byte header.
        /// </summary>
        public static XrcTcMsgOpCode GetOpCode(byte[] buffer)
        {
            return (XrcTcMsgOpCode)ByteShift.GetUshort(buffer, 0);
        }

        public static uint GetLen(byte[] buffer)
        {
            return ByteShift.GetUint(buffer, 20);
        }

        public static int GetHeaderCrc(byte[] buffer)
        {
            return ByteShift.GetUshort(buffer, 24);
        }
    }
}
