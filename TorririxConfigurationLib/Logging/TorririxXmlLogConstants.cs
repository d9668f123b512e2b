/*
 * Holds the XML element and attribute names used to write and read the event and call logs,
 * grouped by event kind. A writer and its reader must use the same constant, as GetChildXmlElement
 * and FromChildXmlElement do for a denied resource request. Changing any value stops logs saved
 * under the old name from being read back.
 */
namespace TorririxConfigurationLib.Logging
{
  /// <summary>
  /// Constants for Xml logging of Events.
  /// </summary>
  public static class TorririxXmlLogConstants
  {
    // Common Attributes
    public const string EVENT_LOG_ROOT_ELEMENT    = @"TorririxEventLog";
    public const string TIME_ATTRIBUTE            = @"Time";

    // Boot Event
    public const string BOOT_EVENT_ELEMENT        = @"BootEvent";
    public const string TORRIRIX_VERSION_ATTRIBUTE     = @"TorririxVersion";
    public const string STATUS_ATTRIBUTE          = @"Status";

    // Call Failed Event
    public const string CALL_FAILED_EVENT_ELEMENT      = @"CallFailedEvent";
    public const string CALL_RECORD_ELEMENT            = @"CallRecord";
    /// <summary>
    /// Id names vary in case across groups, such as CallId here and SiteID and NetworkID further
    /// down, so readers must copy the exact text.
    /// </summary>
    public const string CALL_ID_ATTRIBUTE              = @"CallId";
    public const string CALL_TYPE_ATTRIBUTE            = @"CallType";
    public const string DURATION_ATTRIBUTE             = @"Duration";
    public const string SHUTDOWN_REASON_ELEMENT        = @"ShutdownReason";
    public const string SHUTDOWN_DESCRIPTION_ELEMENT   = @"ShutdownDescription";
    public const string LINE_ELEMENT                   = @"Line";
    public const string SOURCE_ID_ELEMENT              = @"SourceId";
    /// <summary>
    /// Despite the ELEMENT suffix, the denied resource request event writes and reads this name as
    /// an attribute.
    /// </summary>
    public const string TARGET_ID_ELEMENT              = @"TargetId";
    public const string DIALED_ELEMENT                 = @"Dialed";
    public const string OVERDIALED_ELEMENT             = @"Overdialed";
    public const string DESCRIPTION_ELEMENT            = @"Description";

    // Connection Event
    public const string CONNECTION_EVENT_ELEMENT  = @"ConnectionEvent";
    public const string CONNECTED_ATTRIBUTE       = @"Connected";
    /// <summary>
    /// XML names are case-sensitive, so the capital D in SiteID must match exactly when reading.
    /// </summary>
    public const string SITE_ID_ATTRIBUTE         = @"SiteID";
    public const string END_POINT_ELEMENT         = @"EndPoint";

    // Login Event
    public const string LOGIN_EVENT_ELEMENT          = @"LoginEvent";
    public const string AUTHENTICATED_ATTRIBUTE      = @"Authenticated";
    public const string ACCOUNT_ELEMENT              = @"Account";
    public const string USER_ATTRIBUTE               = @"User";
    /// <summary>
    /// Same text as END_POINT_ELEMENT, so either constant yields the name EndPoint.
    /// </summary>
    public const string END_POINT_ATTRIBUTE          = @"EndPoint";

    // Reboot Event
    public const string REBOOT_EVENT_ELEMENT      = @"RebootEvent";
    public const string REASON_ELEMENT            = @"Reason";

    // Pin Tracking Event
    public const string PIN_ELEMENT               = @"Pin";

    // SIP Resource Event
    public const string IP_ADDRESS_ATTRIBUTE                = @"IPAddress";
    public const string PORT_ATTRIBUTE                      = @"Port";
    /// <summary>
    /// Holds the same text as TORRIRIX_SIP_CONNECTION_EVENT_ELEMENT, so either constant produces the
    /// same element name.
    /// </summary>
    public const string SIP_CONNECTION_EVENT_ELEMENT        = @"SIPConnectionEvent";
    public const string SIP_RESOURCE_REMOVED_EVENT_ELEMENT  = @"SIPResourceRemovedEvent";

    // License File Event
    public const string LICENSE_FILE_CORRUPT = @"LicenseFileCorrupt";

    // Misc
    public const string TORRIRIX_CALL_LOG_ROOT_ELEMENT        = @"TorririxCallLog";

    // Resource Request Event
    public const string TORRIRIX_RESOURCE_REQUEST_DENIED_ELEMENT = @"ResourceRequestDenied";

    // SIP Connection Event
    public const string TORRIRIX_SIP_CONNECTION_EVENT_ELEMENT = @"SIPConnectionEvent";

    /// <summary>
    /// The text differs from the constant's name, because the XML uses NetworkID.
    /// </summary>
    public const string NET_ID_ATTRIBUTE = @"NetworkID";

    public const string SAVED_KEY_FILE_EVENT_ELEMENT = @"SavedKeyFileEvent";

    public const string CALL_MANAGER_TYPE_ATTRIBUTE = @"CallManagerType";

    public const string AVAILABLE_IPADDRESS_ATTRIBUTE = @"IpAddresses";
    /// <summary>
    /// The attribute and element forms differ in text, IpAddresses versus AvailableIpAddresses, so
    /// the two are not interchangeable.
    /// </summary>
    public const string AVAILABLE_IPADDRESS_ELEMENT = @"AvailableIpAddresses";
  }
}
