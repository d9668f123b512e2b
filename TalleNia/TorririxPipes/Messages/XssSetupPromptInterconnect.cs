/*
 * Setup request for the prompt PCM-to-PCM socket server type, which the constructor sets. After
 * the shared setup header, the body is a 4-byte receive port, a 256-byte zero-padded ASCII host
 * and a 4-byte send port, 264 bytes in all. Decode reads these back in the same order, and
 * ToString adds the three fields to the base text.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssSetupPromptInterconnect : XssSetupRequest
    {
        public XssSetupPromptInterconnect()
            : base()
        {
            ServerType = (byte)XmsStreamingServerType.xmsXssServerTypePromptPcmToPcmSocket;
        }

        #region Public members
        int _PcmReceivePort;

        public int PcmReceivePort
        {
            get { return _PcmReceivePort; }
            set { _PcmReceivePort = value; }
        }

        string _PcmSendHost;

        public string PcmSendHost
        {
            get { return _PcmSendHost; }
            set { _PcmSendHost = value; }
        }

        int _PcmSendPort;

        public int PcmSendPort
        {
            get { return _PcmSendPort; }
            set { _PcmSendPort = value; }
        }
        #endregion


        #region Operator Overrides

        public override void Encode(BinaryWriter bw)
        {
            byte[] buffer = new byte[256];
            base.Encode(bw);
            bw.Write(PcmReceivePort);

            Array.Clear(buffer, 0, buffer.Length);

            // A null host leaves the field as 256 zeros, and a host over 256 bytes makes
            // Array.Copy throw.
            if (PcmSendHost != null)
            {
                byte[] strBuffer = ASCIIEncoding.ASCII.GetBytes(PcmSendHost);

                Array.Copy(strBuffer, buffer, strBuffer.Length);
            }

            bw.Write(buffer);
            bw.Write(PcmSendPort);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            PcmReceivePort = br.ReadInt32();
            byte[] buffer = new byte[256];

            buffer = br.ReadBytes(buffer.Length);

            // The zero padding stays in the string, so PcmSendHost decodes to 256 characters
            // whatever length was sent.
            PcmSendHost = ASCIIEncoding.ASCII.GetString(buffer);
            PcmSendPort = br.ReadInt32();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("XssSetupPromptInterconnect ");
            // Inserts the base text, which ends with " Server Type:" and the byte, between the
            // class name and the PCM fields.
            sb.Append(base.ToString());
            sb.Append(" PcmReceive:");
            sb.Append(PcmReceivePort);
            sb.Append(" PcmSendHost:");
            sb.Append(PcmSendHost);
            sb.Append(" PcmSendPort:");
            sb.Append(PcmSendPort);

            return sb.ToString();
        }
        #endregion
    }
}
