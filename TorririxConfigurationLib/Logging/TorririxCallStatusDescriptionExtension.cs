using System.Text;

namespace TorririxConfigurationLib.Logging
{
    /// <summary>
    /// Maps a call status description to localized text by choosing a fixed "@"-prefixed key for
    /// each value and passing it to Translator.Lang.GetString.
    /// </summary>
    public static class TorririxCallStatusDescriptionExtension
    {
        public static string Description(this TorririxCallStatusDescription csd)
        {
            switch (csd)
            {
                case TorririxCallStatusDescription.RadioUnavailable:
                    return Translator.Lang.GetString("@TorririxCallStatusDescription.RadioUnavailable");
                case TorririxCallStatusDescription.ResourcesUnavailable:
                    return Translator.Lang.GetString("@TorririxCallStatusDescription.ResourcesUnavailable");
                case TorririxCallStatusDescription.MaxCallTime:
                    return Translator.Lang.GetString("@TorririxCallStatusDescription.MaxCallTime");
                case TorririxCallStatusDescription.FirmwareUpgrade:
                    return Translator.Lang.GetString("@TorririxCallStatusDescription.FirmwareUpgrade");
                // CallComplete and every value without its own case, including undefined casts,
                // share this key, so a new enum member reads as call complete until it gets a
                // case.
                default:
                    return Translator.Lang.GetString("@TorririxCallStatusDescription.CallComplete");
            }
        }
    }
}
