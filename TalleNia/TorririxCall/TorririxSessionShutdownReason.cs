namespace TalleNia.TorririxCall
{
    /// <summary>
    /// Why a call session ended
    /// </summary>
    public enum TorririxSessionShutdownReason
    {
        NormalShutdown,
        ErrorShutdown
    }
}
