/*
 * Setup request for the duplex private server type, which the constructor sets. Unlike the other
 * setup variants, its ids and ports are signed 4-byte ints. It also carries two send hosts as
 * fixed 256-byte zero-padded ASCII fields, giving a 536-byte body after the shared setup header.
 * Encode and Decode walk the same eight fields in the same order.
 */
using System;
using System.Text;
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssSetupPrivateInterconnect : XssSetupRequest
    {
        public XssSetupPrivateInterconnect()
            : base()
        {
            ServerType = (byte)XmsStreamingServerType.xmsXssServerTypeDuplexPrivate;
        }

        #region Public members

        int _EncodeSrcId;

        public int EncodeSrcId
        {
            get { return _EncodeSrcId; }
            set { _EncodeSrcId = value; }
        }

        int _EncodeTgtId;

        public int EncodeTgtId
        {
            get { return _EncodeTgtId; }
            set { _EncodeTgtId = value; }
        }

        int _IpscReceivePort;

        public int IpscReceivePort
        {
            get { return _IpscReceivePort; }
            set { _IpscReceivePort = value; }
        }

        string _IpscSendHost;

        public string IpscSendHost
        {
            get { return _IpscSendHost; }
            set { _IpscSendHost = value; }
        }

        int _IpscSendPort;

        public int IpscSendPort
        {
            get { return _IpscSendPort; }
            set { _IpscSendPort = value; }
        }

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
            bw.Write(EncodeSrcId);
            bw.Write(EncodeTgtId);
            // Ports go out as 4-byte ints here, whereas the other setup requests use 2-byte ports.
            bw.Write(IpscReceivePort);

            Array.Clear(buffer, 0, buffer.Length);

            // A null host is sent as 256 zero bytes. A host longer than 256 bytes makes Array.Copy
            // throw, so hosts must fit, and non-ASCII characters are encoded as '?'.
            if (IpscSendHost != null)
            {
                byte[] strBuffer = ASCIIEncoding.ASCII.GetBytes(IpscSendHost);

                Array.Copy(strBuffer, buffer, strBuffer.Length);
            }

            bw.Write(buffer);

            bw.Write(IpscSendPort);
            bw.Write(PcmReceivePort);

            // The scratch buffer is shared, so clearing it again keeps bytes of IpscSendHost out
            // of the PcmSendHost field when the second host is shorter.
            Array.Clear(buffer, 0, buffer.Length);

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
            EncodeSrcId = br.ReadInt32();
            EncodeTgtId = br.ReadInt32();
            IpscReceivePort = br.ReadInt32();
            byte[] buffer = new byte[256];

            // The initial array only supplies the length 256. ReadBytes returns a new array, which
            // is shorter if the stream ends early.
            buffer = br.ReadBytes(buffer.Length);

            // The zero padding stays in the string, so the host is 256 characters long even for a
            // short name. A host sent as null comes back as 256 '\0' characters, not null.
            IpscSendHost = ASCIIEncoding.ASCII.GetString(buffer);
            IpscSendPort = br.ReadInt32();
            PcmReceivePort = br.ReadInt32();

            buffer = br.ReadBytes(buffer.Length);

            PcmSendHost = ASCIIEncoding.ASCII.GetString(buffer);
            PcmSendPort = br.ReadInt32();
        }

        #endregion

    }
}
