namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Result of a network call request, sent as one byte in XrcTcNetCallResponse. Pending means
    /// the site has no resource yet and sends another response once the call is set up or refused.
    /// </summary>
    public enum TcCallRequestResultCode : byte
    {
        Incall = 0,
        Pending = 1,
        NoPermission = 2,
        Error = 3,
        Invalid = 4,
        NoResource = 5
    }
}
