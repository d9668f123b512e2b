using System;
using System.Text;

namespace TorririxConfigurationLib
{
    /// <summary>
    /// Maps a SIP resource type to localized text through a fixed key for each type, looked up with
    /// Translator.Lang.GetString.
    /// </summary>
    public static class TorririxSipResourceTypeExtension
    {
        public static string Description(this TorririxSipResourceType resourceType)
        {
            string _Description = String.Empty;

            switch (resourceType)
            {
                case TorririxSipResourceType.GATEWAY_DEVICE:
                    _Description = Translator.Lang.GetString("@TorririxSipResourceType_KEY_1");
                    break;
                case TorririxSipResourceType.DID:
                    _Description = Translator.Lang.GetString("@TorririxSipResourceType_KEY_2");
                    break;
                case TorririxSipResourceType.CUCM:
                    _Description = Translator.Lang.GetString("@TorririxSipResourceType_KEY_3");
                    break;
                // Any other value, including an undefined cast, falls back to the same key as
                // GATEWAY_DEVICE.
                default:
                    _Description = Translator.Lang.GetString("@TorririxSipResourceType_KEY_1");
                    break;
            }
            return _Description;
        }
    }
}
