/*
 * Stops wave playback on a server. After the base header the body is the 16-byte server id and a
 * 4-byte PlayDirection, 20 bytes in all, with no WaveId, unlike the play requests.
 */
using System.IO;


namespace TalleNia.TorririxPipes.Messages
{
    public class XssStopWave : TorririxStreamingServerMessage
    {
        #region Public members

        public override int OpCode
        {
            get
            {
                return XSS_STOP_WAV;
            }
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

            // Raw write with no length prefix, so the id must be 16 bytes for Decode to find
            // PlayDirection.
            bw.Write(ServerId);

            bw.Write(PlayDirection);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);

            ServerId = br.ReadBytes(ServerId.Length);

            PlayDirection = br.ReadUInt32();
        }

        #endregion
    }
}
