/*
 * Event log record for a corrupt license file, serialized as an empty "LicenseFileCorrupt" element
 * to which the base class adds the Time attribute, with display texts fetched by key from
 * Translator.Lang.GetString.
 */
using System.Xml.Linq;


namespace TorririxConfigurationLib.Logging.EventLogs
{
    public class TorririxEventLogLicenseFileCorrupt : TorririxEventLogBaseRecord
    {

        public override string DisplayEventType
        {
            get
            {
                return Translator.Lang.GetString("@TorririxEventLogLicenseFileCorrupt.DisplayEventType");
            }
        }

        public override string DisplayDetails
        {
            get
            {
                return Translator.Lang.GetString("@TorririxEventLogBootEvent.DisplayDetails");
            }
        }

       
        public override XElement GetChildXmlElement()
        {
            return new XElement("LicenseFileCorrupt");
        }
    }
}
