/*
 * Trusted-connection message whose only member reports the ACK opcode; it adds no fields.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public class XrcTcAck : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.ACK;
            }
        }
    }
}
