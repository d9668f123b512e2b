/*
 * Records a change in a SIP connection for the event log: peer address, port, connected state and
 * resource type. GetChildXmlElement writes these under a SIPConnectionEvent element, and
 * FromChildXmlElement reads the same names back. The Display properties format them through the
 * translator.
 */
using System;
using System.Xml.Linq;

namespace TorririxConfigurationLib.Logging.EventLogs
{
    public class TorririxEventLogSipConnectionEvent : TorririxEventLogBaseRecord
    {
        public string EndPoint = string.Empty;
        public int Port;
        public bool IsConnected;
        public TorririxSipResourceType Type;

        public TorririxEventLogSipConnectionEvent()
            : base()
        { }

        public override XElement GetChildXmlElement()
        {
            return new XElement("SIPConnectionEvent",
                                    new XAttribute("Connected", IsConnected),
                                    new XAttribute("Port", Port),
                                    new XElement("IPAddress", EndPoint),
                                    new XElement("CallManagerType", Type.ToString()));
        }

        public override void FromChildXmlElement(XElement element)
        {
            base.FromChildXmlElement(element);
            XAttribute conAtt = element.Attribute("Connected");
            if (conAtt != null)
            {
                bool.TryParse(conAtt.Value, out IsConnected);
            }

            XAttribute portAtt = element.Attribute("Port");
            if (portAtt != null)
            {
                // As with Connected, a port that does not parse becomes 0, because TryParse always
                // sets its out argument. A missing attribute leaves Port unchanged.
                int.TryParse(portAtt.Value, out Port);
            }

            XElement ipAddress = element.Element("IPAddress");
            if (ipAddress != null)
            {
                EndPoint = ipAddress.Value;
            }

            XElement callManagerType = element.Element("CallManagerType");
            // Parsing into a local keeps Type unchanged when the name is missing or unknown,
            // unlike the integer and boolean fields above.
            TorririxSipResourceType type;
            if (callManagerType != null && Enum.TryParse(callManagerType.Value, true, out type))
            {
                Type = type; 
            }
        }

        public override string DisplayEventType 
        {
            get { return Translator.Lang.GetString("@TorririxEventLogSipConnectionEvent.DisplayEventType"); }
        }

        public override string DisplayDetails 
        {
            get 
            { 
                // {0} is the address, {1} the port, {2} the localized state word and {3} the
                // resource type's Description text.
                return string.Format(Translator.Lang.GetString("@TorririxEventLogSipConnectionEvent.DisplayDetails"),
                                    EndPoint,
                                    Port,
                                    (IsConnected ? 
                                        Translator.Lang.GetString("@TorririxEventLogSipConnectionEvent.Connected") : 
                                        Translator.Lang.GetString("@TorririxEventLogSipConnectionEvent.Disconnected")),
                                    Type.Description()); 
            }
        }
    }
}
