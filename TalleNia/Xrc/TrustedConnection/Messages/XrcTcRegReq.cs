namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Registration request sent first on every new link; no body.
    /// </summary>
    public class XrcTcRegReq : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.RegistrationRequest;
            }
        }
    }
}
