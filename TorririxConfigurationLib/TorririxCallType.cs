namespace TorririxConfigurationLib
{
  /// <summary>
  /// Different call types Torririx supports.
  /// </summary>
  public enum TorririxCallType
  {
    /// <summary>
    /// Unknown is 0, so it is the default for an unset call type.
    /// </summary>
    Unknown,
    OutboundPrivate,
    InboundPrivate,
    InboundGroup,
    Normal,
    Traffic,
    No_Service,
  }
}
