/*
 * Asks for a streaming target to be added. After the base header the body is a fixed 35-byte
 * record: a type byte, a 16-byte server id, a 16-byte ASCII address field and a 2-byte port.
 * Encode and Decode walk these fields in the same order, so a change to one must be made in the
 * other too.
 */
using System;
using System.Text;
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssAddTarget : TorririxStreamingServerMessage
    {
        public const int OP_CODE = XSS_ADD_TARGET;

        #region Public members

        byte _TargetType;
        public byte TargetType
        {
            get { return _TargetType; }
            set { _TargetType = value; }
        }

        public byte[] ServerId = new byte[16];

        string _ipAddr;

        public string IpAddr
        {
            get { return _ipAddr; }
            set { _ipAddr = value; }
        }

        ushort _Port;

        public ushort Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        public override int OpCode
        {
            get
            {
                return OP_CODE;
            }
        }

        #endregion

        #region Operators

        public override void Encode(BinaryWriter bw)
        {
            byte[] ipBuffer=new byte[16];

            base.Encode(bw);

            bw.Write(TargetType);
            bw.BaseStream.Write(ServerId, 0, ServerId.Length);

            // IpAddr must be set first, because ASCII GetBytes throws on null. Text longer than 16
            // bytes is cut, and shorter text is padded: 9 characters are followed by 7 zero bytes.
            byte[] ipAddr = ASCIIEncoding.ASCII.GetBytes(IpAddr);
            Array.Copy(ipAddr, ipBuffer, ((ipBuffer.Length >= ipAddr.Length) ? ipAddr.Length : ipBuffer.Length));

            bw.BaseStream.Write(ipBuffer, 0, ipBuffer.Length);

            bw.Write(Port);
        }

        public override void Decode(BinaryReader br)
        {
            byte[] ipBuffer = new byte[16];

            base.Decode(br);
            TargetType = br.ReadByte();
            ServerId = br.ReadBytes(ServerId.Length);
            ipBuffer = br.ReadBytes(ipBuffer.Length);

            // The zero padding stays in the string as '\0' characters, so the decoded value is 16
            // characters long even for a short address.
            IpAddr = ASCIIEncoding.ASCII.GetString(ipBuffer);

            Port = br.ReadUInt16();

        }
        #endregion





    }
}
