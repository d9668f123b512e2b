/*
 * Asks a streaming server to play a wave by numeric id. After the base header the body is WaveId
 * (4 bytes), the server id (16) and PlayDirection (4), 24 bytes in all, in the order Encode writes
 * and Decode reads them.
 */
using System.IO;


namespace TalleNia.TorririxPipes.Messages
{
    public class XssPlayWave : TorririxStreamingServerMessage
    {
        #region Public members

        public override int OpCode
        {
            get
            {
                return XSS_PLAY_WAV;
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
            // Written raw with no length prefix, so the array must stay 16 bytes for Decode to
            // line up.
            bw.Write(ServerId);
            bw.Write(PlayDirection);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            WaveId = br.ReadUInt32();
            // ReadBytes reads on until all 16 bytes are in; a stream that ends first gives a
            // shorter id rather than throwing.
            ServerId = br.ReadBytes(ServerId.Length);
            PlayDirection = br.ReadUInt32();
        }

        #endregion

        #region constructors & destructors

        public XssPlayWave()
        {
        }

        /// <summary>
        /// ServerId stays zeroed and PlayDirection stays 0 until they are set.
        /// </summary>
        public XssPlayWave(uint waveId)
        {
            WaveId = waveId;
        }

        #endregion
    }
}
