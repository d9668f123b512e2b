/*
 * Reply to a setup request, sent under XSS_SETUP_RSP. After the base header come a server-type
 * byte, a result byte and a 16-byte server id, 18 bytes in all. It keeps its own ServerType rather
 * than inheriting from XssSetupRequest, but places that byte at the same offset, right after the
 * header.
 */
using System;
using System.Text;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssSetupPcmToIpscResp : TorririxStreamingServerMessage
    {
        #region Public members
        public const int OP_CODE = XSS_SETUP_RSP;

        public override int OpCode
        {
            get
            {
                return OP_CODE;
            }
        }

        byte _ServerType = 0;

        public byte ServerType
        {
            get { return _ServerType; }
            set { _ServerType = value; }
        }

        byte _Result;

        public byte Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        public byte[] ServerId = new byte[16];
        #endregion

        #region public operators
        public override void Encode(System.IO.BinaryWriter bw)
        {
            base.Encode(bw);
            bw.Write(ServerType);
            bw.Write(Result);
            bw.Write(ServerId);
        }

        public override void Decode(System.IO.BinaryReader br)
        {
            base.Decode(br);
            ServerType = br.ReadByte();
            Result = br.ReadByte();
            // Reads as many bytes as the current ServerId array holds, which is 16 by default.
            ServerId = br.ReadBytes(ServerId.Length);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // The id prints as unbroken hex: BitConverter turns bytes 0A FF into "0A-FF", and
            // Replace makes that "0AFF". Sixteen bytes make 32 characters.
            sb.AppendFormat("XssSetupPcmToIpscResp - Server Type:{0} Result:{1} ServerId:{2}", ServerType, Result, BitConverter.ToString(ServerId).Replace("-", ""));

            return sb.ToString();
        }

        #endregion
    }
}
