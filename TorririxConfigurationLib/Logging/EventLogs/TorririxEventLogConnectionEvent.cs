/*
 * Records a site connecting or disconnecting for the event log, and moves it to and from its own
 * XML child element. GetChildXmlElement and FromChildXmlElement are the inverse pair used with the
 * base record's XML handling. The two Display properties turn the stored fields into localized
 * text.
 */
using System;
using System.Xml.Linq;

namespace TorririxConfigurationLib.Logging.EventLogs
{
    public class TorririxEventLogConnectionEvent : TorririxEventLogBaseRecord
    {
        public string EndPoint = string.Empty;
        public int SiteId;
        public bool IsConnected;
        
        public TorririxEventLogConnectionEvent()
            : base()
        { }

        public override XElement GetChildXmlElement()
        {
            return new XElement("ConnectionEvent",
                                    new XAttribute("Connected", IsConnected),
                                    new XAttribute("SiteID", SiteId),
                                    new XElement("EndPoint", EndPoint));
        }

        /// <summary>
        /// A value is read only when its node exists, so a missing node keeps the current field
        /// value. A present node that fails TryParse resets the field to false or 0, because
        /// TryParse always assigns its out argument.
        /// </summary>
        public override void FromChildXmlElement(XElement element)
        {
            base.FromChildXmlElement(element);
            XAttribute attConnected = element.Attribute("Connected");
            if (attConnected != null)
            {
                bool.TryParse(attConnected.Value, out IsConnected);
            }

            XAttribute attSiteId = element.Attribute("SiteID");
            if (attSiteId != null)
            {
                int.TryParse(attSiteId.Value, out SiteId);
            }

            XElement endPoint = element.Element("EndPoint");
            if (endPoint != null)
            {
                EndPoint = endPoint.Value;
            }

        }

        public override string DisplayEventType
        {
          get { return Translator.Lang.GetString("@TorririxEventLogConnectionEvent.DisplayEventType"); }
        }

        public override string DisplayDetails 
        {
          get 
          { 
              // The translated template gets the site id as {0}, the localized connected or
              // disconnected word as {1}, and the end point as {2}.
              return string.Format(Translator.Lang.GetString("@TorririxEventLogConnectionEvent.DisplayDetails"),
                                                    SiteId,
                                                    (IsConnected ?
                                                        Translator.Lang.GetString("@TorririxEventLogConnectionEvent.Connected") :
                                                        Translator.Lang.GetString("@TorririxEventLogConnectionEvent.Disconnected")),
                                                    EndPoint); 
          }
        }
    }
}
