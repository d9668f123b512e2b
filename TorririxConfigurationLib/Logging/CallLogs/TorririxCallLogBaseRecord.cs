/*
 * Base for call log records that adds the record time as a "Time" attribute to the element each
 * subclass builds in GetChildXmlElement, written in round-trip "o" format and read back on load.
 */
using System;
using System.Xml.Linq;

namespace TorririxConfigurationLib.Logging.CallLogs
{
    public abstract class TorririxCallLogBaseRecord : TorririxXmlElement
    {
        public DateTime Time = DateTime.MinValue;

        public override XElement GetXmlElement()
        {
            XElement element = GetChildXmlElement();
            element.SetAttributeValue("Time", Time.ToString(DATE_TIME_FORMAT_ROUND_TRIP));
            return element;
        }

        public override void FromChildXmlElement(XElement element)
        {
            XAttribute time = element.Attribute("Time");
            // A missing attribute leaves Time unchanged, and an unparsable one sets it to
            // DateTime.MinValue, which TryParse assigns on failure.
            if (time != null)
                DateTime.TryParse(time.Value, out Time);
        }
    }
}
