/*
 * Holds the fields of one call record as public fields with defaults, so a new record can be used
 * before any value is set.
 */
using System;
using System.Xml;

namespace TorririxConfigurationLib.Logging
{
    public class TorririxCallRecord
    {
        public string CallId = String.Empty;
        /// <summary>
        /// Kept as an xs:duration string: a zero TimeSpan gives "PT0S", which XmlConvert.ToTimeSpan
        /// reads back as "00:00:00".
        /// </summary>
        public string Duration = XmlConvert.ToString(new TimeSpan(0));
        public TorririxCallStatus ShutdownReason = TorririxCallStatus.NormalShutdown;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value.
        /// </summary>
        public TorririxCallStatusDescription ShutdownDescription;
        public int SourceId = 0;
        public int TargetId = 0;
        public TorririxCallType CallType = TorririxCallType.Unknown;
        public int Pin = 0;
        public int NetId = 0;
        public String Line = String.Empty;
        public String Dialed = String.Empty;
        public String OverDialed = String.Empty;
    }
}
