/*
 * Setup request for the prompt-group socket server type, which the constructor chooses. The body
 * follows the shared setup header written by the base Encode, which is the message header plus a
 * server-type byte. It adds a 16-byte session id, two 4-byte encode ids, a 2-byte IpscReceivePort
 * and seven 4-byte call and keying settings, 54 bytes in all. Decode reads the same fields in the
 * same order, so the two lists must change together.
 */
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssPromptToInterconnectGroupCall : XssSetupRequest
    {
        /// <summary>
        /// Every setup request shares one op code, so the ServerType set here is what marks the
        /// request as this variant.
        /// </summary>
        public XssPromptToInterconnectGroupCall()
            : base()
        {
            ServerType = (byte)XmsStreamingServerType.xmsXssServerTypePromptGroupSocket;
        }

        #region public members


        public byte[] SessionId = new byte[16];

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

        ushort _IpscReceivePort;

        public ushort IpscReceivePort
        {
            get { return _IpscReceivePort; }
            set { _IpscReceivePort = value; }
        }

        uint _MaxKeyTimeMs;

        public uint MaxKeyTimeMs
        {
            get { return _MaxKeyTimeMs; }
            set { _MaxKeyTimeMs = value; }
        }

        uint _MaxCallTimeMs;

        public uint MaxCallTimeMs
        {
            get { return _MaxCallTimeMs; }
            set { _MaxCallTimeMs = value; }
        }

        uint _KeyMode;

        public uint KeyMode
        {
            get { return _KeyMode; }
            set { _KeyMode = value; }
        }

        uint _KeyButton;

        public uint KeyButton
        {
            get { return _KeyButton; }
            set { _KeyButton = value; }
        }

        uint _UnkeyButton;

        public uint UnkeyButton
        {
            get { return _UnkeyButton; }
            set { _UnkeyButton = value; }
        }

        uint _VoxSensitivity;

        public uint VoxSensitivity
        {
            get { return _VoxSensitivity; }
            set { _VoxSensitivity = value; }
        }

        uint _VoxKeyDecayMs;

        public uint VoxKeyDecayMs
        {
            get { return _VoxKeyDecayMs; }
            set { _VoxKeyDecayMs = value; }
        }



        #endregion

        #region Operator Overrides

        public override void Encode(BinaryWriter bw)
        {
            // The base call must come first, because it writes the header and server-type byte
            // that the receiver reads before these fields.
            base.Encode(bw);
            // Written raw, so SessionId must be exactly 16 bytes; otherwise every later field is
            // shifted for the reader.
            bw.Write(SessionId);
            bw.Write(EncodeSrcId);
            bw.Write(EncodeTgtId);
            // This is the only 2-byte field; everything else after the session id is 4 bytes.
            bw.Write(IpscReceivePort);
            bw.Write(MaxKeyTimeMs);
            bw.Write(MaxCallTimeMs);
            bw.Write(KeyMode);
            bw.Write(KeyButton);
            bw.Write(UnkeyButton);
            bw.Write(VoxSensitivity);
            bw.Write(VoxKeyDecayMs);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            // ReadBytes reads on until all 16 bytes are in, however the stream splits them.
            SessionId = br.ReadBytes(SessionId.Length);
            EncodeSrcId = br.ReadUInt32();
            EncodeTgtId = br.ReadUInt32();
            // This must stay a 2-byte read to match the ushort that Encode writes.
            IpscReceivePort = br.ReadUInt16();
            MaxKeyTimeMs = br.ReadUInt32();
            MaxCallTimeMs = br.ReadUInt32();
            KeyMode = br.ReadUInt32();
            KeyButton = br.ReadUInt32();
            UnkeyButton = br.ReadUInt32();
            VoxSensitivity = br.ReadUInt32();
            VoxKeyDecayMs = br.ReadUInt32();
        }

        #endregion
    }
}
