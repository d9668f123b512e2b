/*
 * Round-trips the version and status as attributes of a BootEvent element and formats them into
 * localized display text; on read, the base class handles its part first.
 */
using System.Xml.Linq;

namespace TorririxConfigurationLib.Logging.EventLogs
{
    /// <summary>
    /// Boot event log record holding the TORRIRIX version and boot status.
    /// </summary>
    public class TorririxEventLogBootEvent : TorririxEventLogBaseRecord
    {
        /// <summary>
        /// Initialized empty because XAttribute rejects a null value when GetChildXmlElement builds
        /// the element.
        /// </summary>
        public string TorririxVersion = string.Empty;
        public TorririxBootStatus Status;

        public override XElement GetChildXmlElement()
        {
            return new XElement("BootEvent",
                new XAttribute("TorririxVersion", TorririxVersion),
                new XAttribute("Status", Status));
        }

        public override void FromChildXmlElement(XElement element)
        {
            // base
            base.FromChildXmlElement(element);
            //
            XAttribute xmlTorririxVersion = element.Attribute("TorririxVersion");
            if (xmlTorririxVersion != null)
            {
                TorririxVersion = xmlTorririxVersion.Value;
            }
            XAttribute xmlStatus = element.Attribute("Status");
            // A missing attribute keeps the current Status; an unknown name sets it to the enum's
            // zero value, since TryParse writes its out field on failure.
            if (xmlStatus != null)
            {
                System.Enum.TryParse<TorririxBootStatus>(xmlStatus.Value, true, out Status);
            }
        }

        public override string DisplayEventType
        {
            get { return Translator.Lang.GetString("@TorririxEventLogBootEvent.DisplayEventType"); }
        }

        public override string DisplayDetails
        {
            // The version and the status's Description() are passed as the first and second format
            // arguments.
            get { return string.Format(Translator.Lang.GetString("@TorririxEventLogBootEvent.DisplayDetails"), TorririxVersion, Status.Description()); }
        }
    }
}
