/*
 * Stores a reboot event as a "RebootEvent" XML element holding the reboot reason and the account
 * that caused it, while the base class writes and reads its Time attribute. GetChildXmlElement
 * writes Reason by its enum name and the account's User and EndPoint as attributes, and
 * FromChildXmlElement reads them back after the base has read Time. DisplayEventType and
 * DisplayDetails turn the record into localized text through Translator.Lang.
 */
using System;
using System.Text;
using System.Xml.Linq;

namespace TorririxConfigurationLib.Logging.EventLogs
{
    public class TorririxEventLogRebootEvent : TorririxEventLogBaseRecord
    {
        /// <summary>
        /// Stays Unknown until a caller sets it or a parsed Reason element replaces it.
        /// </summary>
        public TorririxRebootReason Reason = TorririxRebootReason.Unknown;

        /// <summary>
        /// Starts as a new empty account, so Account is non-null unless a caller sets it to null.
        /// </summary>
        public TorririxUserAccount Account = new TorririxUserAccount();

        public override XElement GetChildXmlElement()
        {
            // Reason goes in as element text, which is its enum name, so FromChildXmlElement can
            // parse it back by name.
            return new XElement("RebootEvent",
                        new XElement("Reason", Reason),
                        new XElement("Account",
                            new XAttribute("User", Account.User),
                            new XAttribute("EndPoint", Account.EndPoint)
                    )
                );
        }

        public override void FromChildXmlElement(XElement element)
        {
            // The base class reads the Time attribute first. Missing Reason or Account elements
            // keep their defaults.
            base.FromChildXmlElement(element);
            
            XElement reason = element.Element("Reason");
            // When the text does not parse, TryParse still writes its out argument, so Reason
            // becomes the enum's zero value instead of keeping its earlier value.
            if (reason != null)
                Enum.TryParse(reason.Value, out Reason);

            XElement account = element.Element("Account");
            if (account != null)
            {
                // Both attributes must be present, because a missing User or EndPoint attribute
                // makes .Value throw a NullReferenceException.
                Account = new TorririxUserAccount()
                {
                    User = account.Attribute("User").Value,
                    EndPoint = account.Attribute("EndPoint").Value
                };
            }
        }

        public override string DisplayEventType
        {
            get
            {
                return Translator.Lang.GetString("@TorririxEventLogRebootEvent.DisplayEventType");
            }
        }

        public override string DisplayDetails
        {
            get
            {
                string _DisplayDetails = String.Empty;

                // Only user-initiated reboots and shutdowns show the account's user and endpoint.
                // Other reasons show the localized reason text.
                if (this.Reason == TorririxRebootReason.UserInitiatedReboot || this.Reason == TorririxRebootReason.UserInitiatedShutdown)
                {
                    // Account is null only when a caller set it so; the system text is then used
                    // even for a user-initiated reason.
                    if (this.Account!=null)
                    {
                        // The resource text gets User as argument 0 and EndPoint as argument 1.
                        _DisplayDetails =  String.Format(
                            Translator.Lang.GetString("@TorririxEventLogRebootEvent.DisplayDetailsUser"),
                            this.Account.User,
                            this.Account.EndPoint);
                    }
                    else
                    {
                        _DisplayDetails = String.Format(
                            Translator.Lang.GetString("@TorririxEventLogRebootEvent.DisplayDetailsSystem"),
                            EnumTorririxRebootReasonExtension.Description(Reason));
                    }
                }
                else
                {
                    _DisplayDetails = String.Format(
                            Translator.Lang.GetString("@TorririxEventLogRebootEvent.DisplayDetailsSystem"),
                            EnumTorririxRebootReasonExtension.Description(Reason));
                }
                return _DisplayDetails;
            }
        }
    }
}
