using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml;

namespace TorririxConfigurationLib.Logging
{
    /// <summary>
    /// Base for log records that convert to XML: subclasses build their element through
    /// GetChildXmlElement and GetXmlElement and read it back in FromChildXmlElement. ToString
    /// flattens the element tree into one readable line, printing Time attributes as UTC, Duration
    /// attributes as TimeSpan text and empty attributes as "NULL".
    /// </summary>
    public abstract class TorririxXmlElement 
	{

        /// <summary>
        /// The standard round-trip format, which the record base classes use to write their Time
        /// attribute.
        /// </summary>
        public static readonly string DATE_TIME_FORMAT_ROUND_TRIP = "o";

        public abstract XElement GetXmlElement();

        public abstract void FromChildXmlElement(XElement element);

        public abstract XElement GetChildXmlElement();

        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();
            BuildXmlString(GetXmlElement(), sb, attribute =>
            {
                string value = String.Empty;
                if (attribute.Name == "Time")
                {
                    DateTime dt = XmlConvert.ToDateTime(attribute.Value);
                    value = dt.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss.fff 'UTC'");
                }
                else if (attribute.Name == "Duration")
                {
                    // Turns an xs:duration back into TimeSpan text; for example, "PT1M30S" prints
                    // as "00:01:30".
                    value = XmlConvert.ToTimeSpan(attribute.Value).ToString();
                }
                else if (attribute.Value.Length > 0)
                {
                    value = attribute.Value;
                }
                else
                {
                    value = "NULL";
                }
                return value;
            });
            return sb.ToString();
        }

        private StringBuilder BuildXmlString(XElement element, StringBuilder sb = null, Func<XAttribute, string> AttributeValueFormatter = null)
        {
            if (sb == null)
                sb = new StringBuilder();
            if (AttributeValueFormatter == null)
                AttributeValueFormatter = attribute =>
                {
                    return attribute.Value.Length > 0 ? attribute.Value : "NULL";
                };
            // Only leaf elements print their text; with the default formatter, <Call Id="7"
            // Line=""/> gives "Call:  [Id: 7, Line: NULL]".
            sb.AppendFormat("{0}: {1}", element.Name, !element.HasElements ? element.Value : String.Empty);
            element.Attributes().ToList().ForEach(item =>
            {
                // The first attribute opens the bracket and the last closes it, so a lone
                // attribute gets both.
                sb.Append(element.FirstAttribute == item ? " [" : ", ");
                sb.AppendFormat("{0}: {1}", item.Name, AttributeValueFormatter(item));
                if (element.LastAttribute == item)
                    sb.Append("]");
            });

            // Children are appended depth first after a comma, into the same builder and with the
            // same formatter, so nesting is flattened into one line.
            element.Elements().ToList().ForEach(item => BuildXmlString(item, sb.Append(", "), AttributeValueFormatter));
            return sb;
        }
    }
}
