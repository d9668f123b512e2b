/*
 * Builds and parses the prompt private-call setup request. The constructor fixes ServerType;
 * Encode writes the base header and that type byte first, then SessionId, the two ids, the receive
 * port, the host field and the send port. Decode reads them back in the same order. Both methods
 * must keep matching order and widths, since nothing on the wire marks where one field ends.
 */
using System;
using System.Text;
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// Prompt private setup. It has 4-byte signed ids and ports plus a 256-byte zero-padded ASCII
    /// send host.
    /// </summary>
    public class XssPromptToInterconnectPrivateCall : XssSetupRequest
    {
        public XssPromptToInterconnectPrivateCall()
            : base()
        {
            // Set here so each new instance carries the prompt-private type byte that
            // XssSetupRequest.Encode writes; a caller can still overwrite it before encoding.
            ServerType = (byte)XmsStreamingServerType.xmsXssServerTypePromptPrivateSocket;
        }

        #region public members

        public byte[] SessionId = new byte[16];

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



        #endregion

        #region Operator Overrides

        public override void Encode(BinaryWriter bw)
        {
            byte[] buffer = new byte[256];
            base.Encode(bw);
            // Written raw with no length prefix, so SessionId must stay exactly 16 bytes for the
            // ints after it to line up with Decode.
            bw.Write(SessionId);
            bw.Write(EncodeSrcId);
            bw.Write(EncodeTgtId);
            bw.Write(IpscReceivePort);

            // The host field is fixed at 256 bytes. A null host gives all zeros, and a host longer
            // than 256 bytes throws.
            Array.Clear(buffer, 0, buffer.Length);

            if (IpscSendHost != null)
            {
                byte[] strBuffer = ASCIIEncoding.ASCII.GetBytes(IpscSendHost);

                // A 10-character host fills bytes 0 to 9, and bytes 10 to 255 stay zero from the
                // clear above.
                Array.Copy(strBuffer, buffer, strBuffer.Length);
            }

            bw.Write(buffer);
            bw.Write(IpscSendPort);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            // If the stream ends early, ReadBytes returns a shorter array and the next ReadInt32
            // throws.
            SessionId = br.ReadBytes(SessionId.Length);
            EncodeSrcId = br.ReadInt32();
            EncodeTgtId = br.ReadInt32();
            IpscReceivePort = br.ReadInt32();
            byte[] buffer = br.ReadBytes(256);

            // Decoded hosts keep their NUL padding out to 256 characters.
            IpscSendHost = ASCIIEncoding.ASCII.GetString(buffer);
            IpscSendPort = br.ReadInt32();
        }

        #endregion

    }
}
