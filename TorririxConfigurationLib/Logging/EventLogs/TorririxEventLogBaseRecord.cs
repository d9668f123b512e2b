/*
 * Base for event log records: subclasses supply the element and the localized display texts, and
 * this class writes the record time as a round-trip "Time" attribute and reads it back as UTC.
 */
using System;
using System.Xml.Linq;

namespace TorririxConfigurationLib.Logging.EventLogs
{
    public abstract class TorririxEventLogBaseRecord : TorririxXmlElement
    {
        public DateTime Time = DateTime.MinValue;

        public abstract string DisplayEventType { get; }

        public abstract string DisplayDetails { get; }
        
        public override XElement GetXmlElement()
        {
            XElement element = GetChildXmlElement();
            element.SetAttributeValue("Time", Time.ToString(DATE_TIME_FORMAT_ROUND_TRIP));
            return element;
        }

        public override void FromChildXmlElement(XElement element)
        {
            XAttribute time = element.Attribute("Time");
            if (time != null)
                DateTime.TryParse(time.Value,out Time);
            // TryParse turns a value with a "Z" or offset suffix into local time, so this converts
            // it back to UTC; it also runs when the attribute is missing, converting whatever Time
            // already holds.
            Time = Time.ToUniversalTime();
        }
    }
}
