namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Site notice that voice has started on a call; no body is read.
    /// </summary>
    public class XrcTcFirstVoiceSeen : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.FirstVoiceSeen;
            }
        }
    }
}
