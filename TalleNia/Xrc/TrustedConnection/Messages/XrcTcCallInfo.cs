namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Call report from a watched site; no body is read.
    /// </summary>
    public class XrcTcCallInfo : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.CallInfo;
            }
        }
    }
}
