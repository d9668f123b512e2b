/*
 * Lists the kinds of SIP resource, each with a display name in its Description attribute;
 * GATEWAY_DEVICE is zero, the default.
 */
namespace TorririxConfigurationLib
{
  using System.ComponentModel;

  public enum TorririxSipResourceType
  {
    [Description("SIP to PSTN Gateway")]
    GATEWAY_DEVICE, 

    [Description("Direct Inward Dial")]
    DID, 

    [Description("SIP Digital Telephony")]
    CUCM,

    [Description("TORRIRIX Only")]
    TORRIRIX_ONLY
  }
} // namespace TorririxConfigurationLib
