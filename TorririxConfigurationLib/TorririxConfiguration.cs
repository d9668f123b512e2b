/*
 * Holds the unit's whole configuration as one process-wide object. It is created with defaults on
 * first use, replaced by Load or Default, and written out by SaveToFile through XmlSerializer.
 * SnapShot stores a deep copy of the current object, and IsCriticalDirty and IsDirty compare the
 * current object against that copy, field by field, to tell whether anything changed. SnapShot
 * must run before the dirty checks, which report dirty while no snapshot exists. Load, Default and
 * the creation step in GetInstance share one lock, while SnapShot and the dirty checks read the
 * static fields without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;


namespace TorririxConfigurationLib
{
    public class TorririxConfiguration
    {
        /// <summary>
        /// Uppercase hex MD5 of the ASCII bytes of the default username, with the dashes
        /// BitConverter inserts removed, giving 32 characters. ResetDefaults stores this digest
        /// string as Password.
        /// </summary>
        public static readonly string DEFAULT_PASSWORD = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(new System.Text.ASCIIEncoding().GetBytes("admin"))).Replace("-", "");

        public const int CURRENT_REC_VER = 2;
        public const int RTP_PORT_LIST_SIZE = 256;
        public const int IPSC_PORT_LIST_SIZE = 256;
        public const int DEFAULT_RTP_START_PORT = 45000;
        public const int DEFAULT_RTP_PORTS = 32;
        public const int DEFAULT_IPSC_START_PORT = 50000;
        public const int DEFAULT_IPSC_PORTS = 32;
        public const int SITE_INFO_LIST_SIZE = 256;
        public const int DEFAULT_NETWORK_MANAGER_CONNECTION_PORT = 4444;
        public const int XSS_KEY_MODE_MANUAL = 0;
        public const int XSS_KEY_MODE_VOX = 1;
        /// <summary>
        /// 100 × 1,048,576 = 104,857,600 bytes, reused below as the default maximum size of the
        /// debug, event and call log files.
        /// </summary>
        public const int LOG_FILE_SIZE_LIMIT_BYTES = 1048576 * 100; //100mb
        public const int TORRIRIX_DEFAULT_SRC_ID = 16776414;

        /// <summary>
        /// Field initializers like this one give a deserialized object these values when its XML
        /// lacks the element, since only GetInstance and Default run ResetDefaults.
        /// </summary>
        public int TorririxUnitId = TORRIRIX_DEFAULT_SRC_ID;

        public const int DEFAULT_MESSAGE_TIMEOUT_MS = 2000;

        public int DefaultMessageTimeoutMs = DEFAULT_MESSAGE_TIMEOUT_MS;

        public const int DEFAULT_SIP_LISTEN_PORT = 5060;
        public const int DEFAULT_MAX_KEYUP_TIME_MS = 60000;
        public const int DEFAULT_MAX_CALL_TIME_MS = 600000;
        public const int DEFAULT_GROUP_KEY_MODE = XSS_KEY_MODE_MANUAL;
        public const int DEFAULT_INBOUND_RING_TIMEOUT_MS = 60000;
        public const int DEFAULT_INBOUND_RING_INTERVAL_MS = 3000;
        public const int DEFAULT_NETWORK_ID = 3500;
        public const TelephoneEvent DEFAULT_GROUP_KEY_BUTTON = TelephoneEvent.Star;
        public const TelephoneEvent DEFAULT_GROUP_UNKEY_BUTTON = TelephoneEvent.Pound;
        public const string DEFAULT_USERNAME = "admin";
        public const bool DEFAULT_REQUIRE_PIN = false;
        public const int DEFAULT_VOX_KEY_DELAY_MS = 300;
        public const int DEFAULT_VOX_DECAY_DELAY_MS = 600;
        public const int DEFAULT_DEBUG_PORT = 5555;
        public const int DEFAULT_MAX_DEBUG_FILE_SIZE = TorririxConfiguration.LOG_FILE_SIZE_LIMIT_BYTES;
        public const int DEFAULT_MAX_EVENT_LOG_FILE_SIZE = TorririxConfiguration.LOG_FILE_SIZE_LIMIT_BYTES;
        public const int DEFAULT_MAX_CALL_LOG_FILE_SIZE = TorririxConfiguration.LOG_FILE_SIZE_LIMIT_BYTES;
        public const string DEFAULT_LAN1_IP = "192.168.1.15";
        public const string DEFAULT_LAN2_IP = "192.168.1.16";
        public const string DEFAULT_LAN3_IP = "192.168.1.17";
        public const string DEFAULT_LAN4_IP = "192.168.1.18";
        public const string DEFAULT_LAN5_IP = "192.168.1.19";
        public const string DEFAULT_LAN6_IP = "192.168.1.20";
        public const string DEFAULT_LAN_GATEWAY_IP = "192.168.1.1";
        public const string DEFAULT_LAN_DNS_IP = "192.168.1.1";
        public const string DEFAULT_LAN_NET_MASK = "255.255.255.0";
        public const bool DEFAULT_DIGEST_AUTH = false;
        /// <summary>
        /// Three short pound presses. ResetDefaults adds these elements to the object's own list,
        /// so clearing or growing that list leaves this array as it is.
        /// </summary>
        public static readonly TorririxDtmfButtonPress[] DEFAULT_HANGUP_SEQUENCE =
        {
            new TorririxDtmfButtonPress(XssTelephoneEvents.TE_POUND,DtmfButtonPressLength.Short),
            new TorririxDtmfButtonPress(XssTelephoneEvents.TE_POUND,DtmfButtonPressLength.Short),
            new TorririxDtmfButtonPress(XssTelephoneEvents.TE_POUND,DtmfButtonPressLength.Short)
        };

        /// <summary>
        /// The live configuration that callers reach through GetInstance. Load and Default swap in
        /// a new object instead of changing this one.
        /// </summary>
        private static TorririxConfiguration instance = null;
        /// <summary>
        /// Deep copy made by SnapShot, used only as the baseline for IsCriticalDirty and IsDirty.
        /// </summary>
        private static TorririxConfiguration snapShot = null;

        /// <summary>
        /// Replaces the live configuration with one deserialized from configStream, reading from
        /// the stream's current position. On any exception the previous object is put back, the
        /// error is written to the console and false is returned, so a failed load leaves the
        /// earlier configuration in place. The stream is not closed here.
        /// </summary>
        public static bool Load(Stream configStream)
        {
            bool result = false;

            lock (TorririxConfiguration.instanceLock)
            {
                TorririxConfiguration backup = TorririxConfiguration.instance;

                try
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(TorririxConfiguration));
                    // The loaded object skips ResetDefaults, so anything the XML omits keeps its
                    // initializer value. For example, a missing Lan1 stays null, a missing hangup
                    // sequence stays empty, and a missing VoxSensitivity stays 0, which the getter
                    // later reads as 4.
                    TorririxConfiguration.instance = deserializer.Deserialize(configStream) as TorririxConfiguration;
                    result = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    TorririxConfiguration.instance = backup;
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the live configuration by serializing it to memory and deserializing it back. The
        /// copy shares no objects with the live one, so later edits to the live configuration do
        /// not reach the baseline.
        /// </summary>
        public static void SnapShot()
        {
            MemoryStream snapshotStream = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(typeof(TorririxConfiguration));

            serializer.Serialize(snapshotStream, TorririxConfiguration.instance);

            // The write leaves the position at the end of the data, so it must be rewound before
            // Deserialize can read it.
            snapshotStream.Position = 0;
            TorririxConfiguration.snapShot = serializer.Deserialize(snapshotStream) as TorririxConfiguration;
        }

        /// <summary>
        /// Reports whether anything in the critical group differs from the snapshot. That group is
        /// the six LAN interfaces, network id, SIP listen ports, RTP and IPSC port lists, site
        /// list, SIP resources and contacts, LipsInfo and the SIP digest settings. It returns at
        /// the first difference it finds, and returns true when either object is missing.
        /// </summary>
        public static bool IsCriticalDirty()
        {
            if ((TorririxConfiguration.snapShot == null) || (TorririxConfiguration.instance == null))
            {
                return true;
            }

            // Each nullable member follows the same pattern. When the live value exists, its
            // Equals decides; when it is null, a non-null snapshot value counts as a change. Two
            // nulls count as equal.
            if (TorririxConfiguration.instance.Lan1 != null)
            {
                if (!TorririxConfiguration.instance.Lan1.Equals(TorririxConfiguration.snapShot.Lan1))
                {
                    return true;
                }
            }
            else if (TorririxConfiguration.snapShot.Lan1 != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.Lan2 != null)
            {
                if (!TorririxConfiguration.instance.Lan2.Equals(TorririxConfiguration.snapShot.Lan2))
                {
                    return true;
                }
            }
            else if (TorririxConfiguration.snapShot.Lan2 != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.Lan3 != null)
            {
                if (!TorririxConfiguration.instance.Lan3.Equals(TorririxConfiguration.snapShot.Lan3))
                {
                    return true;
                }
            }
            else if (TorririxConfiguration.snapShot.Lan3 != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.Lan4 != null)
            {
                if (!TorririxConfiguration.instance.Lan4.Equals(TorririxConfiguration.snapShot.Lan4))
                {
                    return true;
                }
            }
            else if (TorririxConfiguration.snapShot.Lan4 != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.Lan5 != null)
            {
                if (!TorririxConfiguration.instance.Lan5.Equals(TorririxConfiguration.snapShot.Lan5))
                {
                    return true;
                }
            }
            else if (TorririxConfiguration.snapShot.Lan5 != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.Lan6 != null)
            {
                if (!TorririxConfiguration.instance.Lan6.Equals(TorririxConfiguration.snapShot.Lan6))
                {
                    return true;
                }
            }
            else if (TorririxConfiguration.snapShot.Lan6 != null)
            {
                return true;
            }

            if (!TorririxConfiguration.instance.NetworkId.Equals(TorririxConfiguration.snapShot.NetworkId))
            {
                return true;
            }

            if (TorririxConfiguration.instance.SipListenPorts != null)
            {
                // Lists are compared by count first, then element by element in order, so the same
                // ports in a different order count as a change.
                if (TorririxConfiguration.instance.SipListenPorts.Count != TorririxConfiguration.snapShot.SipListenPorts.Count)
                {
                    return true;
                }

                for (int i = 0; i < TorririxConfiguration.instance.SipListenPorts.Count; ++i)
                {
                    if (!TorririxConfiguration.instance.SipListenPorts[i].Equals(TorririxConfiguration.snapShot.SipListenPorts[i]))
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.SipListenPorts != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.RtpPortList != null)
            {
                if (TorririxConfiguration.instance.RtpPortList.Count != TorririxConfiguration.snapShot.RtpPortList.Count)
                {
                    return true;
                }

                for (int i = 0; i < TorririxConfiguration.instance.RtpPortList.Count; ++i)
                {
                    // Port lists hold ints, so != compares the values directly.
                    if (TorririxConfiguration.instance.RtpPortList[i] != TorririxConfiguration.snapShot.RtpPortList[i])
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.RtpPortList != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.IpscPortList != null)
            {
                if (TorririxConfiguration.instance.IpscPortList.Count != TorririxConfiguration.snapShot.IpscPortList.Count)
                {
                    return true;
                }

                for (int i = 0; i < TorririxConfiguration.instance.IpscPortList.Count; ++i)
                {
                    if (TorririxConfiguration.instance.IpscPortList[i] != TorririxConfiguration.snapShot.IpscPortList[i])
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.IpscPortList != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.SiteInfoList != null)
            {
                if (TorririxConfiguration.instance.SiteInfoList.Count != TorririxConfiguration.snapShot.SiteInfoList.Count)
                {
                    return true;
                }

                for (int i = 0; i < TorririxConfiguration.instance.SiteInfoList.Count; ++i)
                {
                    TorririxSiteInfo currentItem = TorririxConfiguration.instance.SiteInfoList[i];
                    // Unlike the other lists, site entries are matched by lookup, not by position:
                    // each live entry must equal some snapshot entry with the same SiteId. With
                    // equal counts, reordering is not a change, so live [B, A] against snapshot
                    // [A, B] is clean. Entries are not counted off as they match, so live [A, A]
                    // against snapshot [A, B] also passes.
                    bool found = TorririxConfiguration.snapShot.SiteInfoList.Any(item => item.SiteId == currentItem.SiteId && item.Equals(currentItem));
                    if (!found)
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.SiteInfoList != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.SipResources != null)
            {
                if (TorririxConfiguration.instance.SipResources.Count != TorririxConfiguration.snapShot.SipResources.Count)
                {
                    return true;
                }

                for (int i = 0; i < TorririxConfiguration.instance.SipResources.Count; ++i)
                {
                    if (!TorririxConfiguration.instance.SipResources[i].Equals(TorririxConfiguration.snapShot.SipResources[i]))
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.SipResources != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.SipContacts != null)
            {
                if (TorririxConfiguration.instance.SipContacts.Count != TorririxConfiguration.snapShot.SipContacts.Count)
                {
                    return true;
                }

                for (int i = 0; i < TorririxConfiguration.instance.SipContacts.Count; ++i)
                {
                    if (!TorririxConfiguration.instance.SipContacts[i].Equals(TorririxConfiguration.snapShot.SipContacts[i]))
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.SipContacts != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.LipsInfo != null)
            {
                // A snapshot taken without LipsInfo differs from one that has it
                if (TorririxConfiguration.snapShot.LipsInfo == null
                    || TorririxConfiguration.instance.LipsInfo.Type != TorririxConfiguration.snapShot.LipsInfo.Type)
                {
                    return true;
                }
                // Once the types match, allowed addresses are compared by count and then in order,
                // like the other lists.
                if (TorririxConfiguration.instance.LipsInfo.AllowedIpAddr.Count != TorririxConfiguration.snapShot.LipsInfo.AllowedIpAddr.Count)
                {
                    return true;
                }
                for (int i = 0; i < TorririxConfiguration.instance.LipsInfo.AllowedIpAddr.Count; ++i)
                {
                    if (!TorririxConfiguration.instance.LipsInfo.AllowedIpAddr[i].Equals(TorririxConfiguration.snapShot.LipsInfo.AllowedIpAddr[i]))
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.LipsInfo != null)
            {
                return true;
            }



            // The three digest strings are compared only when the live value is non-null; a null
            // live value is not checked against the snapshot.
            if (TorririxConfiguration.instance.SipDigestPassword != null)
            {
                if (!TorririxConfiguration.instance.SipDigestPassword.Equals(TorririxConfiguration.snapShot.SipDigestPassword))
                {
                    return true;
                }

            }

            if (TorririxConfiguration.instance.SipDigestRealm != null)
            {
                if (!TorririxConfiguration.instance.SipDigestRealm.Equals(TorririxConfiguration.snapShot.SipDigestRealm))
                {
                    return true;
                }
            }

            if (TorririxConfiguration.instance.SipDigestUsername != null)
            {
                if (!TorririxConfiguration.instance.SipDigestUsername.Equals(TorririxConfiguration.snapShot.SipDigestUsername))
                {
                    return true;
                }
            }

            if (!TorririxConfiguration.instance.SipDigestEnabled.Equals(TorririxConfiguration.snapShot.SipDigestEnabled))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Covers everything IsCriticalDirty checks, plus alias, key-up and call time limits, group
        /// key mode and buttons, ring timeout and interval, hangup sequence, PIN list, DTMF hangup
        /// and PIN flags, and the VOX settings. It also returns true while no snapshot exists.
        /// </summary>
        public static bool IsDirty()
        {
            if ((TorririxConfiguration.snapShot == null) || (TorririxConfiguration.instance == null))
            {
                return true;
            }

            if (IsCriticalDirty())
            {
                return true;
            }

            if (TorririxConfiguration.instance.Alias != null)
            {
                if (!TorririxConfiguration.instance.Alias.Equals(TorririxConfiguration.snapShot.Alias))
                {
                    return true;
                }
            }
            else if (TorririxConfiguration.snapShot.Alias != null)
            {
                return true;
            }
            if (!TorririxConfiguration.instance.MaxKeyupTimeMs.Equals(TorririxConfiguration.snapShot.MaxKeyupTimeMs))
            {
                return true;
            }
            if (!TorririxConfiguration.instance.MaxCallTimeMs.Equals(TorririxConfiguration.snapShot.MaxCallTimeMs))
            {
                return true;
            }

            if (!TorririxConfiguration.instance.GroupKeyMode.Equals(TorririxConfiguration.snapShot.GroupKeyMode))
            {
                return true;
            }
            if (!TorririxConfiguration.instance.GroupKeyButton.Equals(TorririxConfiguration.snapShot.GroupKeyButton))
            {
                return true;
            }
            if (!TorririxConfiguration.instance.GroupUnkeyButton.Equals(TorririxConfiguration.snapShot.GroupUnkeyButton))
            {
                return true;
            }
            if (!TorririxConfiguration.instance.InboundRingTimeoutMs.Equals(TorririxConfiguration.snapShot.InboundRingTimeoutMs))
            {
                return true;
            }
            if (!TorririxConfiguration.instance.InboundRingIntervalMs.Equals(TorririxConfiguration.snapShot.InboundRingIntervalMs))
            {
                return true;
            }

            if (TorririxConfiguration.instance.HangupSequence != null)
            {
                if (TorririxConfiguration.instance.HangupSequence.Count != TorririxConfiguration.snapShot.HangupSequence.Count)
                {
                    return true;
                }

                for (int i = 0; i < TorririxConfiguration.instance.HangupSequence.Count; ++i)
                {
                    if (!TorririxConfiguration.instance.HangupSequence[i].Equals(TorririxConfiguration.snapShot.HangupSequence[i]))
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.HangupSequence != null)
            {
                return true;
            }

            if (TorririxConfiguration.instance.PinAccessList != null)
            {
                if (TorririxConfiguration.instance.PinAccessList.Count != TorririxConfiguration.snapShot.PinAccessList.Count)
                {
                    return true;
                }

                for (int i = 0; i < TorririxConfiguration.instance.PinAccessList.Count; ++i)
                {
                    if (!TorririxConfiguration.instance.PinAccessList[i].Equals(TorririxConfiguration.snapShot.PinAccessList[i]))
                    {
                        return true;
                    }
                }
            }
            else if (TorririxConfiguration.snapShot.PinAccessList != null)
            {
                return true;
            }

            if (!TorririxConfiguration.instance.IsDtmfHangupEnabled.Equals(TorririxConfiguration.snapShot.IsDtmfHangupEnabled))
            {
                return true;
            }

            if (!TorririxConfiguration.instance.RequirePin.Equals(TorririxConfiguration.snapShot.RequirePin))
            {
                return true;
            }

            // VoxSensitivity is compared through its getter, so any out-of-range stored value on
            // either side compares as 4.
            if (!TorririxConfiguration.instance.VoxSensitivity.Equals(TorririxConfiguration.snapShot.VoxSensitivity))
            {
                return true;
            }

            if (!TorririxConfiguration.instance.VoxDecayMs.Equals(TorririxConfiguration.snapShot.VoxDecayMs))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The list properties have no setter. XmlSerializer fills such collection properties by
        /// adding to the list the getter returns, so they still round-trip through Load and
        /// SnapShot, and each list object stays owned by its configuration.
        /// </summary>
        public List<TorririxSipListenPort> SipListenPorts
        {
            get
            {
                return sipListenPorts;
            }
        }

        public List<int> RtpPortList
        {
            get
            {
                return rtpPortList;
            }
        }

        public List<int> IpscPortList
        {
            get
            {
                return ipscPortList;
            }
        }

        public List<TorririxDtmfButtonPress> HangupSequence
        {
            get
            {
                return hangupSequence;
            }
        }

        public TorririxSiteInfoListDataSource SiteInfoList
        {
            get
            {
                return siteInfoList;
            }
        }

        public List<TorririxPinAccessEntry> PinAccessList
        {
            get
            {
                return pinAccessList;
            }
        }

        public List<TorririxSipResourceInfo> SipResources
        {
            get
            {
                return sipResources;
            }
        }

        public List<SipContactLookupEntry> SipContacts
        {
            get
            {
                return sipContacts;
            }
        }

        /// <summary>
        /// The auto-properties start at their type defaults (null, 0 or false) until ResetDefaults
        /// or deserialization sets them.
        /// </summary>
        public string Alias { get; set; }

        public uint MaxKeyupTimeMs { get; set; }

        public uint MaxCallTimeMs { get; set; }

        public uint GroupKeyMode { get; set; }

        public TelephoneEvent GroupKeyButton { get; set; }

        public TelephoneEvent GroupUnkeyButton { get; set; }

        public long InboundRingTimeoutMs { get; set; }

        public long InboundRingIntervalMs { get; set; }

        public NetIfSettings Lan1 { get; set; }

        public NetIfSettings Lan2 { get; set; }

        public NetIfSettings Lan3 { get; set; }

        public NetIfSettings Lan4 { get; set; }

        public NetIfSettings Lan5 { get; set; }

        public NetIfSettings Lan6 { get; set; }

        public int NetworkId { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// ResetDefaults stores DEFAULT_PASSWORD here, which is an MD5 hex string, not the plain
        /// word.
        /// </summary>
        public string Password { get; set; }

        public bool RequirePin { get; set; }

        public bool IsDtmfHangupEnabled { get; set; }

        /// <summary>
        /// The valid VOX sensitivity range is 1 to 7 inclusive, applied only when VoxSensitivity is
        /// read.
        /// </summary>
        public const int VOX_SENSITIVITY_MIN = 1;

        public const int VOX_SENSITIVITY_MAX = 7;

        public const int VOX_SENSITIVITY_DEFAULT = 4;

        private int voxSensitivity;

        public int VoxSensitivity
        {
            get
            {
                // Reading repairs the stored value: anything outside 1 to 7 is overwritten with 4
                // and returned. So a stored 0 or 8 reads as 4, while 7 reads as 7. The setter
                // accepts any value, so the range is applied lazily.
                if ((voxSensitivity < VOX_SENSITIVITY_MIN) || (voxSensitivity > VOX_SENSITIVITY_MAX))
                {
                    voxSensitivity = TorririxConfiguration.VOX_SENSITIVITY_DEFAULT;
                }

                return voxSensitivity;
            }
            set
            {
                voxSensitivity = value;
            }
        }

        private const int VOX_DECAY_MS_MIN = 300;

        private const int VOX_DECAY_MS_MAX = 900;

        private const int VOX_DECAY_DEFAULT = 600;

        private int voxDecayMs;

        public int VoxDecayMs
        {
            get
            {
                //This setting has been removed from the UI
                //Always will return the default value
                return TorririxConfiguration.VOX_DECAY_DEFAULT;
            }
            set
            {
                // The stored value is kept, but the getter never returns it. So setting it changes
                // neither what is read, nor IsDirty, nor the XML that SaveToFile writes.
                voxDecayMs = value;
            }
        }

        public int NetworkManagerConnectionPort { get; set; }

        public TorririxLipsInfo LipsInfo { get; set; }

        public bool SipDigestEnabled { get; set; }

        public string SipDigestRealm { get; set; }

        public string SipDigestUsername { get; set; }

        public string SipDigestPassword { get; set; }

        /// <summary>
        /// The list fields are created once per object and the shown code never reassigns them, so
        /// the list getters never return null. ResetDefaults clears and refills them in place.
        /// </summary>
        private List<TorririxSipListenPort> sipListenPorts = new List<TorririxSipListenPort>();

        private List<int> rtpPortList = new List<int>();

        private List<int> ipscPortList = new List<int>();

        private List<TorririxDtmfButtonPress> hangupSequence = new List<TorririxDtmfButtonPress>();

        private TorririxSiteInfoListDataSource siteInfoList = new TorririxSiteInfoListDataSource();

        private List<TorririxPinAccessEntry> pinAccessList = new List<TorririxPinAccessEntry>();

        private List<TorririxSipResourceInfo> sipResources = new List<TorririxSipResourceInfo>();

        private List<SipContactLookupEntry> sipContacts = new List<SipContactLookupEntry>();

        /// <summary>
        /// Guards creating or replacing instance in GetInstance, Load and Default.
        /// </summary>
        private static object instanceLock = new object();

        /// <summary>
        /// Private, so outside code obtains configurations through GetInstance, Load or Default.
        /// </summary>
        private TorririxConfiguration()
        {
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once an instance exists, and the
        /// inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static TorririxConfiguration GetInstance()
        {
            if (instance == null)
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        TorririxConfiguration result = new TorririxConfiguration();
                        result.ResetDefaults();
                        instance = result;
                    }
                }
            }

            // Reads the field again, so if Load or Default replaced the object meanwhile, the
            // newest one is returned.
            return TorririxConfiguration.instance;
        }

        /// <summary>
        /// Replaces the configuration with one holding the defaults.
        /// </summary>
        public static void Default()
        {
            // Callers that kept a reference from an earlier GetInstance still hold the old object.
            // The snapshot is left alone, so a later IsDirty compares the defaults against the old
            // baseline.
            lock (instanceLock)
            {
                TorririxConfiguration result = new TorririxConfiguration();
                result.ResetDefaults();
                instance = result;
            }
        }

        /// <summary>
        /// Sets the defaults in place on this object. Lists are cleared before they are filled, so
        /// repeated calls do not add duplicate entries.
        /// </summary>
        private void ResetDefaults()
        {
            TorririxUnitId = TORRIRIX_DEFAULT_SRC_ID;

            DefaultMessageTimeoutMs = DEFAULT_MESSAGE_TIMEOUT_MS;


            sipListenPorts.Clear();
            // One SIP listen port, 5060.
            sipListenPorts.Add(new TorririxSipListenPort(DEFAULT_SIP_LISTEN_PORT));
            MaxKeyupTimeMs = DEFAULT_MAX_KEYUP_TIME_MS;
            MaxCallTimeMs = DEFAULT_MAX_CALL_TIME_MS;
            GroupKeyMode = DEFAULT_GROUP_KEY_MODE;

            GroupKeyButton = DEFAULT_GROUP_KEY_BUTTON;
            GroupUnkeyButton = DEFAULT_GROUP_UNKEY_BUTTON;

            InboundRingTimeoutMs = DEFAULT_INBOUND_RING_TIMEOUT_MS;
            InboundRingIntervalMs = DEFAULT_INBOUND_RING_INTERVAL_MS;
            NetworkManagerConnectionPort = DEFAULT_NETWORK_MANAGER_CONNECTION_PORT;

            VoxSensitivity = TorririxConfiguration.VOX_SENSITIVITY_DEFAULT;
            VoxDecayMs = TorririxConfiguration.VOX_DECAY_DEFAULT;

            rtpPortList.Clear();
            // Fills 32 consecutive RTP ports, 45000 through 45031.
            for (int i = 0; i < DEFAULT_RTP_PORTS; ++i)
            {
                rtpPortList.Add(DEFAULT_RTP_START_PORT + i);
            }

            ipscPortList.Clear();
            // Likewise 32 IPSC ports, 50000 through 50031.
            for (int i = 0; i < DEFAULT_IPSC_PORTS; ++i)
            {
                ipscPortList.Add(DEFAULT_IPSC_START_PORT + i);
            }

            Username = DEFAULT_USERNAME;
            Password = DEFAULT_PASSWORD;
            RequirePin = DEFAULT_REQUIRE_PIN;

            hangupSequence.Clear();
            hangupSequence.AddRange(DEFAULT_HANGUP_SEQUENCE);

            // The six interfaces differ only in IpAddress, taken from DEFAULT_LAN1_IP through
            // DEFAULT_LAN6_IP, and share one gateway, DNS server and net mask.
            Lan1 = new NetIfSettings()
            {
                DNS = DEFAULT_LAN_DNS_IP,
                Gateway = DEFAULT_LAN_GATEWAY_IP,
                IpAddress = DEFAULT_LAN1_IP,
                NetMask = DEFAULT_LAN_NET_MASK
            };

            Lan2 = new NetIfSettings()
            {
                DNS = DEFAULT_LAN_DNS_IP,
                Gateway = DEFAULT_LAN_GATEWAY_IP,
                IpAddress = DEFAULT_LAN2_IP,
                NetMask = DEFAULT_LAN_NET_MASK
            };

            Lan3 = new NetIfSettings()
            {
                DNS = DEFAULT_LAN_DNS_IP,
                Gateway = DEFAULT_LAN_GATEWAY_IP,
                IpAddress = DEFAULT_LAN3_IP,
                NetMask = DEFAULT_LAN_NET_MASK
            };

            Lan4 = new NetIfSettings()
            {
                DNS = DEFAULT_LAN_DNS_IP,
                Gateway = DEFAULT_LAN_GATEWAY_IP,
                IpAddress = DEFAULT_LAN4_IP,
                NetMask = DEFAULT_LAN_NET_MASK
            };

            Lan5 = new NetIfSettings()
            {
                DNS = DEFAULT_LAN_DNS_IP,
                Gateway = DEFAULT_LAN_GATEWAY_IP,
                IpAddress = DEFAULT_LAN5_IP,
                NetMask = DEFAULT_LAN_NET_MASK
            };

            Lan6 = new NetIfSettings()
            {
                DNS = DEFAULT_LAN_DNS_IP,
                Gateway = DEFAULT_LAN_GATEWAY_IP,
                IpAddress = DEFAULT_LAN6_IP,
                NetMask = DEFAULT_LAN_NET_MASK
            };

            SipDigestEnabled = DEFAULT_DIGEST_AUTH;
            SipDigestUsername = "";
            SipDigestPassword = "";
            SipDigestRealm = "";

            // LipsInfo starts with type UNSET and an empty allowed-address list. IsCriticalDirty
            // compares both parts against the snapshot.
            LipsInfo = new TorririxLipsInfo();
            LipsInfo.Type = CallManagerType.UNSET;
            LipsInfo.AllowedIpAddr = new System.Collections.Generic.List<TorririxAllowedIpAddr>();
        }

        /// <summary>
        /// Writes this object as XML to the given stream. The stream is not closed here, so the
        /// caller must flush and close it.
        /// </summary>
        public void SaveToFile(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(this.GetType());

            serializer.Serialize(stream, this);
        }
    }
}
