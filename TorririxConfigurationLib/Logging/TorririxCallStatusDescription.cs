namespace TorririxConfigurationLib.Logging
{
  /// <summary>
  /// Specific description of what the call was.
  /// </summary>
  public enum TorririxCallStatusDescription
  {
    /// <summary>
    /// CallComplete is 0, so it is the default description of a call.
    /// </summary>
    CallComplete, 
    RadioUnavailable, 
    ResourcesUnavailable, 
    MaxCallTime, 
    FirmwareUpgrade, 
    Closed,
    Error,
    Incomplete,
    FailedRouteADN,
    UNKNOWN_CAUSE,
    PROMPT_SESSION_TIMEOUT,
    RadioBusy,
    ServiceShutdown,
  }
}
