/*
 * Records a login attempt for the event log, with the account's user and end point and whether
 * authentication succeeded. It carries these through the record's XML child element in both
 * directions. The Display properties build localized type and detail text from those fields.
 */
using System;
using System.Xml.Linq;

namespace TorririxConfigurationLib.Logging.EventLogs
{
    public class TorririxEventLogLoginEvent : TorririxEventLogBaseRecord
    {
        public TorririxUserAccount Account = new TorririxUserAccount();
        public bool IsAuthenticated;
        
        public TorririxEventLogLoginEvent()
            : base()
        { }

        public override XElement GetChildXmlElement()
        {
            // Account.User and Account.EndPoint must not be null here, because XAttribute rejects
            // a null value; a new account starts both as empty strings.
            return new XElement("LoginEvent",
                                    new XAttribute("Authenticated", IsAuthenticated),
                                    new XElement("Account",
                                        new XAttribute("User", Account.User),
                                        new XAttribute("EndPoint", Account.EndPoint)));
        }

        public override void FromChildXmlElement(XElement element)
        {
            base.FromChildXmlElement(element);
            XAttribute authAtt = element.Attribute("Authenticated");
            if (authAtt != null)
            {
                bool.TryParse(authAtt.Value, out IsAuthenticated);
            }

            XElement account = element.Element("Account");
            if (account != null)
            {
                // A present Account element replaces the whole account object. Both its User and
                // EndPoint attributes must exist, since their Value is read without a null check.
                Account = new TorririxUserAccount()
                {
                    User = account.Attribute("User").Value,
                    EndPoint = account.Attribute("EndPoint").Value
                };
            }
        }

        public override string DisplayEventType 
        { 
            get { return Translator.Lang.GetString("@TorririxEventLogLoginEvent.DisplayEventType"); }
        }

        public override string DisplayDetails 
        {
            get 
            { 
                // {0} is the user, {1} the localized authenticated or failed word, and {2} the end
                // point.
                return string.Format(Translator.Lang.GetString("@TorririxEventLogLoginEvent.DisplayDetails"),
                                    Account.User,
                                    (IsAuthenticated ?
                                        Translator.Lang.GetString("@TorririxEventLogLoginEvent.Authenticated") :
                                        Translator.Lang.GetString("@TorririxEventLogLoginEvent.FailedAuthentication")),
                                    Account.EndPoint); 
            }
        }
    }
}
