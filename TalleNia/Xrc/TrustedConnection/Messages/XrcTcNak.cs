namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Negative acknowledgement carrying the MessageId of the refused message; no body.
    /// </summary>
    public class XrcTcNak : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.NAK;
            }
        }
    }
}
