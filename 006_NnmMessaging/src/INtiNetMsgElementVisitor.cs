namespace NnmMessaging {
    /// <summary>
    /// One Visit per concrete message, so an encoder or decoder handles each message's fields.
    /// </summary>
    public interface INtiNetMsgElementVisitor {
        void Visit(NnmXrtInfoResp msg);
        void Visit(NnmXrtInfoRespSr14 msg);
        void Visit(rtd.NnmFindUserRequest msg);
    }
}
