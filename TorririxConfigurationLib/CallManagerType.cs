/*
 * Names the call manager kinds; UNSET is zero, the default value.
 */
namespace TorririxConfigurationLib
{
  public enum CallManagerType
  {
    UNSET,
    SPA8800,
    CUCM,
    ANY
  }
} // TorririxConfigurationLib namespace
