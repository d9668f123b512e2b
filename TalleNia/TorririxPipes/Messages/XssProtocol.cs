namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// Op codes of the streaming server messages the service handles as they arrive
    /// </summary>
    public enum XssProtocol
    {
        XssEvent = TorririxStreamingServerMessage.XSS_SERVER_EVENT
    }
}
