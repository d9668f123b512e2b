/*
 * Setup request for the PcmToIpsc socket server type, which the constructor chooses. After the
 * shared setup header, Encode writes CallType and the two encode ids (4 bytes each), then two
 * 2-byte ports, 16 bytes in all. The class declares no reader-only Decode, so Decode(br) stops
 * after the server-type byte. The overload below reads the five fields.
 */
namespace TalleNia.TorririxPipes.Messages
{
    public class XssSetupPcmToIpsc : XssSetupRequest
    {
        public XssSetupPcmToIpsc()
            : base()
        {
            ServerType = (byte)XmsStreamingServerType.xmsXssServerTypePcmToIpscSocket;
        }

        #region Public members

        uint _CallType;

        public uint CallType
        {
            get { return _CallType; }
            set { _CallType = value; }
        }

        uint _EncodeSrcId;

        public uint EncodeSrcId
        {
            get { return _EncodeSrcId; }
            set { _EncodeSrcId = value; }
        }

        uint _EncodeTgtId;

        public uint EncodeTgtId
        {
            get { return _EncodeTgtId; }
            set { _EncodeTgtId = value; }
        }

        ushort _PcmReceivePort;

        public ushort PcmReceivePort
        {
            get { return _PcmReceivePort; }
            set { _PcmReceivePort = value; }
        }

        ushort _IpscReceivePort;

        public ushort IpscReceivePort
        {
            get { return _IpscReceivePort; }
            set { _IpscReceivePort = value; }
        }


        #endregion

        #region Operator Overrides

        public override void Encode(System.IO.BinaryWriter bw)
        {
            base.Encode(bw);
            bw.Write(CallType);
            bw.Write(EncodeSrcId);
            bw.Write(EncodeTgtId);
            bw.Write(PcmReceivePort);
            bw.Write(IpscReceivePort);
        }

        /// <summary>
        /// Reads no server-type byte, so br must already sit at CallType. The message id goes to
        /// the base overload rather than being read from br.
        /// </summary>
        public void Decode(int messageId, System.IO.BinaryReader br)
        {
            base.Decode(messageId);
            CallType = br.ReadUInt32();
            EncodeSrcId = br.ReadUInt32();
            EncodeTgtId = br.ReadUInt32();
            PcmReceivePort = br.ReadUInt16();
            IpscReceivePort = br.ReadUInt16();
        }

        #endregion
    }
}
