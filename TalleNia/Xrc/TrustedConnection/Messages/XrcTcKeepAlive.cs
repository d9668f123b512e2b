namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Sent by both ends while the link is idle so each can tell a dead link; no body.
    /// </summary>
    public class XrcTcKeepAlive : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.KeepAlive;
            }
        }
    }
}
