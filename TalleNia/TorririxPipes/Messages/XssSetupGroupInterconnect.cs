/*
 * Setup request for the duplex group server type, which the constructor fixes. After the shared
 * setup header from the base Encode, it carries EncodeSrcId and EncodeTgtId (4 bytes each) and
 * PcmReceivePort and IpscReceivePort (2 bytes each). Seven 4-byte timing, keying and Vox settings
 * follow, 40 bytes in all. Encode and Decode list the fields in one order, and reordering one
 * without the other misaligns every later field.
 */
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssSetupGroupInterconnect : XssSetupRequest
    {
        /// <summary>
        /// The server-type byte set here separates this variant from the other setup requests,
        /// which share the same op code.
        /// </summary>
        public XssSetupGroupInterconnect()
            : base()
        {
            ServerType = (byte)XmsStreamingServerType.xmsXssServerTypeDuplexGroup;
        }

        #region Public members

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
            // The base call goes first, because the header and server-type byte come before the
            // fields below on the wire.
            base.Encode(bw);
            bw.Write(EncodeSrcId);
            bw.Write(EncodeTgtId);
            // Both receive ports are 2 bytes here, unlike the 4-byte int ports of the private
            // interconnect request.
            bw.Write(PcmReceivePort);
            bw.Write(IpscReceivePort);
            // From here on, every field is a 4-byte little-endian unsigned integer.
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
            // This consumes the header and server-type byte and leaves br positioned at
            // EncodeSrcId.
            base.Decode(br);
            EncodeSrcId = br.ReadUInt32();
            EncodeTgtId = br.ReadUInt32();
            // These 2-byte reads match the ushort writes; reading 4 bytes would swallow the next
            // field.
            PcmReceivePort = br.ReadUInt16();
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
