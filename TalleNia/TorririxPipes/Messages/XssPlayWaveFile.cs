/*
 * Has the same 24-byte body as the wave-id play request (WaveId, a 16-byte server id,
 * PlayDirection) but is sent under the XSS_PLAY_WAV_FILE op code. Only that op code tells the two
 * apart on the wire.
 */
using System.IO;


namespace TalleNia.TorririxPipes.Messages
{
    public class XssPlayWaveFile : TorririxStreamingServerMessage
    {
        #region Public members

        public override int OpCode
        {
            get
            {
                return XSS_PLAY_WAV_FILE;
            }
        }

        uint _WaveId;

        public uint WaveId
        {
            get { return _WaveId; }
            set { _WaveId = value; }
        }

        public byte[] ServerId = new byte[16];

        uint _PlayDirection;

        public uint PlayDirection
        {
            get { return _PlayDirection; }
            set { _PlayDirection = value; }
        }


        #endregion

        #region Operator Overrides

        public override void Encode(BinaryWriter bw)
        {
            base.Encode(bw);
            bw.Write(WaveId);
            // No length prefix is written, so an id array of any length other than 16 shifts
            // PlayDirection for the reader.
            bw.Write(ServerId);
            bw.Write(PlayDirection);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            WaveId = br.ReadUInt32();
            // ReadBytes reads on until all 16 bytes are in, however the stream splits them.
            ServerId = br.ReadBytes(ServerId.Length);
            PlayDirection = br.ReadUInt32();
        }

        #endregion

        #region constructors & destructors

        public XssPlayWaveFile()
        {
        }

        /// <summary>
        /// The other fields keep their defaults: a zeroed 16-byte id and direction 0.
        /// </summary>
        public XssPlayWaveFile(uint waveId)
        {
            WaveId = waveId;
        }

        #endregion
    }
}
