/*
 * Records a saved key file: the call manager type and the list of available IP addresses. It
 * writes a SavedKeyFileEvent element with a CallManagerType child and, under AvailableIpAddresses,
 * one IpAddresses child per address. It reads the same layout back into a new list. The display
 * text puts the type description and first address into a localized format and appends the rest.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;

namespace TorririxConfigurationLib.Logging.EventLogs
{
    public class TorririxEventLogSaveKeyEvent : TorririxEventLogBaseRecord
    {
        // attributes
        public CallManagerType Xcmt = CallManagerType.SPA8800;
        /// <summary>
        /// Order is kept through XML writing, reading and display.
        /// </summary>
        public List<string> AvailableIpAddr = new List<string>();

        #region Properties
        public override string DisplayEventType
        {
            get { return Translator.Lang.GetString("@TorririxEventLogSaveKeyEvent.DisplayEventType"); }
        }
        public override string DisplayDetails
        {
            get 
            { 
                // The first address fills the format placeholder (empty when there is none), and
                // the rest are appended separated by commas.
                string outStr = string.Format(Translator.Lang.GetString("@TorririxEventLogSaveKeyEvent.DisplayDetails"), 
                    Xcmt.Description(),
                    AvailableIpAddr.FirstOrDefault());

                if (AvailableIpAddr.Count > 1)
                {
                    for (int k=1; k<AvailableIpAddr.Count; k++)
                    {
                        outStr = outStr + string.Format(", {0}", AvailableIpAddr[k]);
                    }
                }

                return outStr;
            }
        }
        #endregion

        #region xml method

        public override XElement GetChildXmlElement()
        {
            // key file Event
            XElement element = new XElement("SavedKeyFileEvent");
            // CallManagerType
            element.Add(new XElement("CallManagerType", Xcmt));
            // Available IP Address
            XElement availableIpAddresses = new XElement("AvailableIpAddresses");
            // The container is added before it is filled; children added afterward still appear,
            // and an empty list writes an empty AvailableIpAddresses element.
            element.Add(availableIpAddresses);
            foreach (var ipAddr in AvailableIpAddr)
            {
                availableIpAddresses.Add(new XElement("IpAddresses", ipAddr));
            }

            return element;
        }

        public override void FromChildXmlElement(XElement element)
        {
            // base
            base.FromChildXmlElement(element);

            // Replaced rather than cleared, so a list obtained earlier from this field keeps its
            // old contents.
            AvailableIpAddr = new List<string>();

            XElement callManagerType = element.Element("CallManagerType");
            if (callManagerType != null)
            {
                // Case-insensitive; an unknown name sets the enum's zero value, and a missing
                // element keeps the current Xcmt.
                System.Enum.TryParse<CallManagerType>(callManagerType.Value, true, out Xcmt);
            }

            XElement availableElem = element.Element("AvailableIpAddresses");
            foreach (XElement ipAddr in availableElem.Elements("IpAddresses"))
            {
                if (ipAddr != null)
                {
                    AvailableIpAddr.Add(ipAddr.Value);
                }
            }
        }

        #endregion
    }
}
