namespace TorririxConfigurationLib.Logging
{
  /// <summary>
  /// State of boot event
  /// </summary>
  public enum TorririxBootStatus
  {
    /// <summary>
    /// Unknown is 0 and is the default until a boot state is set.
    /// </summary>
    Unknown,
    Started,
    Stopped,
    Starting,
    Stopping,
  }
}
