/*
 * Event recording a removed SIP entry and its reason, stored as a Reason attribute on a
 * SIPResourceRemovedEvent element and shown through a localized format.
 */
using System;
using System.Text;
using System.Xml.Linq;


namespace TorririxConfigurationLib.Logging.EventLogs
{
    public class TorririxEventRemovedSipEntry : TorririxEventLogBaseRecord
    {
        public RemovedSipEntryReason Reason { get; set; }

        public override string DisplayEventType
        {
            get { return Translator.Lang.GetString("@TorririxEventLogRemovedSipEntry.DisplayEventType"); }
        }

        public override string DisplayDetails
        {
            // Reason is formatted by its enum member name, not a localized description.
            get { return  String.Format(Translator.Lang.GetString("@TorririxEventLogRemovedSipEntry.DisplayDetails"), Reason); }
        }

        public override XElement GetChildXmlElement()
        {
            return new XElement("SIPResourceRemovedEvent",
                   new XAttribute("Reason", Reason));
        }

        public override void FromChildXmlElement(XElement element)
        {
            // base
            base.FromChildXmlElement (element);
            //
            XAttribute reasonAttr = element.Attribute ("Reason");
            RemovedSipEntryReason reason;
            // Reason changes only when the attribute exists and parses, so a missing or unknown
            // value keeps the previous reason.
            if (reasonAttr != null && System.Enum.TryParse<RemovedSipEntryReason>(reasonAttr.Value, true, out reason))
            {
                Reason = reason;
            }
        }
    }
}
