/*
 * Sends the Watch unit under the WatchSuReg opcode, with the unit's encoding as the entire body.
 * Decode lets the base class read its part of the stream first, then decodes the unit into the
 * existing Watch object from where the base class stopped.
 */
using System.IO;
using System.IO.Compression;

using TorririxConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Trusted-connection message that carries one TorririxUnit for the WatchSuReg opcode.
    /// </summary>
    public class XrcTcWatchReg : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.WatchSuReg;
            }
        }

        public TorririxUnit Watch = new TorririxUnit();

        public override byte[] EncodeBody()
        {
            MemoryStream ret = new MemoryStream();
            Watch.Encode(ret);
            return ret.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Watch.Decode(str);
        }
    }
}
