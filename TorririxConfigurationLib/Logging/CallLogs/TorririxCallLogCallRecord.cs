/*
 * Serializes a TorririxCallRecord to and from a CallRecord XML element. Network id, call id, call
 * type, pin and duration go in attributes; the shutdown reason and description, line, source and
 * target ids and the dialed and overdialed digits go in child elements. Reading starts from a
 * fresh record. A missing item leaves the field as the new record set it, and a value that fails
 * to parse sets the field to zero or the enum's zero value, because TryParse writes its out
 * argument on failure.
 */
using System.Xml.Linq;

namespace TorririxConfigurationLib.Logging.CallLogs
{
    public class TorririxCallLogCallRecord : TorririxCallLogBaseRecord
    {
        /// <summary>
        /// Replaced by a new instance on each FromChildXmlElement call, so references taken to it
        /// earlier do not see later reads.
        /// </summary>
        public TorririxCallRecord Record = new TorririxCallRecord();

        public override XElement GetChildXmlElement()
        {
            // Enum fields are written by their member names, which the Enum.TryParse calls in
            // FromChildXmlElement read back.
            return new XElement("CallRecord",
                                            new XAttribute("NetworkID", Record.NetId),
                                            new XAttribute("CallId", Record.CallId),
                                            new XAttribute("CallType", Record.CallType),
                                            new XAttribute("Pin", Record.Pin),
                                            new XAttribute("Duration", Record.Duration),
                                            new XElement("ShutdownReason", Record.ShutdownReason),
                                            new XElement("ShutdownDescription", Record.ShutdownDescription),
                                            new XElement("Line", Record.Line),
                                            new XElement("SourceId", Record.SourceId),
                                            new XElement("TargetId", Record.TargetId),
                                            new XElement("Dialed", Record.Dialed),
                                            new XElement("Overdialed", Record.OverDialed));
        }

        /// <summary>
        /// The base class reads its own part of the element before the call fields are filled.
        /// </summary>
        public override void FromChildXmlElement(XElement element)
        {
            // base
            base.FromChildXmlElement(element);

            // record
            Record = new TorririxCallRecord();

            // attributes
            XAttribute netId = element.Attribute("NetworkID");
            if (netId != null)
            {
                // On a non-numeric value int.TryParse sets NetId to 0, and no exception is raised.
                int.TryParse(netId.Value, out Record.NetId);
            }
            XAttribute callId = element.Attribute("CallId");
            if (callId != null)
            {
                Record.CallId = callId.Value;
            }
            XAttribute type = element.Attribute("CallType");
            if (type != null)
            {
                // This parse is case-sensitive, unlike the shutdown enums below, so the name must
                // match exactly as GetChildXmlElement writes it.
                System.Enum.TryParse<TorririxCallType>(type.Value, out Record.CallType);
            }
            XAttribute duration = element.Attribute("Duration");
            if (duration != null)
            {
                // Duration is kept as raw text; TorririxEventLogCallFailedEvent later reads it
                // with XmlConvert.ToTimeSpan.
                Record.Duration = duration.Value;
            }

            // child element
            XElement shutdownReason = element.Element("ShutdownReason");
            if (shutdownReason != null)
            {
                // Case-insensitive; a name that matches no member sets the enum's zero value.
                System.Enum.TryParse<TorririxCallStatus>(shutdownReason.Value, true, out Record.ShutdownReason);
            }
            XElement shutdownDescription = element.Element("ShutdownDescription");
            if (shutdownDescription != null)
            {
                System.Enum.TryParse<TorririxCallStatusDescription>(shutdownDescription.Value, true, out Record.ShutdownDescription);
            }
            XElement line = element.Element("Line");
            if (line != null)
            {
                Record.Line = line.Value;
            }
            XElement sourceId = element.Element("SourceId");
            if (sourceId != null)
            {
                int.TryParse(sourceId.Value, out Record.SourceId);
            }
            XElement targetId = element.Element("TargetId");
            if (targetId != null)
            {
                int.TryParse(targetId.Value, out Record.TargetId);
            }
            XElement dialed = element.Element("Dialed");
            if (dialed != null)
            {
                Record.Dialed = dialed.Value;
            }
            XElement overdialed = element.Element("Overdialed");
            if (overdialed != null)
            {
                Record.OverDialed = overdialed.Value;
            }
            XAttribute pin = element.Attribute("Pin");
            if (pin != null)
            {
                // Attributes are looked up by name, so reading Pin last does not depend on where
                // it sits in the element.
                int.TryParse(pin.Value, out Record.Pin);
            }
        }
    }
}
