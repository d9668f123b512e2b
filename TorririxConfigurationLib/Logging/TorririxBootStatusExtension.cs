/*
 * Maps a boot status value to its translated display text, looking up one resource key per status
 * through the shared Translator.
 */
using System;
using System.Text;

namespace TorririxConfigurationLib.Logging
{
    public static class TorririxBootStatusExtension
    {
       public static string Description(this TorririxBootStatus status)
        {
            string _Description = String.Empty;
            // Any value not cased here, even an integer cast to the enum that has no named member,
            // gets the Unknown text rather than an empty string.
            switch (status)
            {
                case TorririxBootStatus.Unknown:
                    _Description = Translator.Lang.GetString("@TorririxBootStatus.Unknown");
                    break;
                case TorririxBootStatus.Started:
                    _Description = Translator.Lang.GetString("@TorririxBootStatus.Started");
                    break;
                case TorririxBootStatus.Stopped:
                    _Description = Translator.Lang.GetString("@TorririxBootStatus.Stopped");
                    break;
                // Values without a case of their own (Starting, Stopping) display the same as Unknown.
                default:
                    _Description = Translator.Lang.GetString("@TorririxBootStatus.Unknown");
                    break;
            }

            return _Description;
        }
    }
}
