/*
 * Turns a TorririxRebootReason into localized text. It asks the shared translator for a key made
 * of the enum type name and the member name, so display code never shows raw enum names.
 */
using System.Text;

namespace TorririxConfigurationLib.Logging
{
    public static class EnumTorririxRebootReasonExtension
    {
        public static string Description(this TorririxRebootReason rebootReason)
        {
            string str = "";
            switch (rebootReason)
            {
                case TorririxRebootReason.Unknown:
                    str = Translator.Lang.GetString("@TorririxRebootReason.Unknown");
                    break;
                case TorririxRebootReason.UserInitiatedReboot:
                    str = Translator.Lang.GetString("@TorririxRebootReason.UserInitiatedReboot");
                    break;
                case TorririxRebootReason.UserInitiatedShutdown:
                    str = Translator.Lang.GetString("@TorririxRebootReason.UserInitiatedShutdown");
                    break;
                case TorririxRebootReason.RequiredReboot:
                    str = Translator.Lang.GetString("@TorririxRebootReason.RequiredReboot");
                    break;
                case TorririxRebootReason.ServiceStopped:
                    str = Translator.Lang.GetString("@TorririxRebootReason.ServiceStopped");
                    break;
                // Any value outside the five named members, such as an integer cast to the enum,
                // gets the Unknown text instead of failing.
                default :
                    str = Translator.Lang.GetString("@TorririxRebootReason.Unknown");
                    break;
            }
            return str;
        }
    }
}
