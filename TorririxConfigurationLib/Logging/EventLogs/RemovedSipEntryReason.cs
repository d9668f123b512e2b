/*
 * Lists the reasons recorded when a SIP entry is removed.
 */
namespace TorririxConfigurationLib.Logging.EventLogs
{
  public enum RemovedSipEntryReason
  {
    NoIpConfigurationFile,
    NoLicense,
  }
} // namespace TorririxConfigurationLib.Logging.EventLogs
