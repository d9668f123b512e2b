namespace TalleNia.TorririxCall
{
    /// <summary>
    /// States of a call session
    /// </summary>
    public enum TorririxSessionState
    {
        Idle,
        Incall,
        Shutdown
    }

    /// <summary>
    /// Handler for a session's state changes
    /// </summary>
    public delegate void TorririxSessionStateChangeHandler(TorririxSessionState state, TorririxSession sender);
}
