namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// The site's answer to XrcTcRegReq, carrying the request's MessageId; no body.
    /// </summary>
    public class XrcTcRegResp : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get
            {
                return XrcTcMsgOpCode.RegistrationResponse;
            }
        }
    }
}
