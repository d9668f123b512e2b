namespace TorririxConfigurationLib.Logging
{
  /// <summary>
  /// Reason the TORRIRIX was rebooted.
  /// </summary>
  public enum TorririxRebootReason
  {
    /// <summary>
    /// Unknown is 0 and is the default reboot reason.
    /// </summary>
    Unknown,
    UserInitiatedReboot,
    UserInitiatedShutdown,
    RequiredReboot,
    ServiceStopped,
    ServiceControl,
    UserInput,
    ConsoleInsert,
  }
}
