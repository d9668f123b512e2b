namespace TorririxConfigurationLib.Logging
{
  /// <summary>
  /// State of a call event
  /// </summary>
  public enum TorririxCallStatus
  {
    /// <summary>
    /// Unknown is 0 and is the default call state.
    /// </summary>
    Unknown,
    NormalShutdown,
    ErrorShutdown,
  }
}
