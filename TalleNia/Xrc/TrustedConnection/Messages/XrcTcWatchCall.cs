namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Asks the site to report its calls; no body.
    /// </summary>
    public class XrcTcWatchCall : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.WatchCall;
            }
        }
    }
}
