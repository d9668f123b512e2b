using System;
using System.Text;

namespace TorririxConfigurationLib.Logging
{
    /// <summary>
    /// Maps a call status to localized text through a fixed resource key for each status, looked up
    /// with Translator.Lang.GetString.
    /// </summary>
    public static class TorririxCallStatusExtension
    {
        public static string Description(this TorririxCallStatus callStatus)
        {
            string _Description = String.Empty;

            switch (callStatus)
            {
                case TorririxCallStatus.Unknown:
                    _Description = Translator.Lang.GetString("@TorririxCallStatus.Unknown");
                    break;
                case TorririxCallStatus.NormalShutdown:
                    _Description = Translator.Lang.GetString("@TorririxCallStatus.NormalShutdown");
                    break;
                case TorririxCallStatus.ErrorShutdown:
                    _Description = Translator.Lang.GetString("@TorririxCallStatus.ErrorShutdown");
                    break;
                // Values outside the three named cases use the same key as Unknown, so a new
                // status reads as unknown until it gets its own case.
                default:
                    _Description = Translator.Lang.GetString("@TorririxCallStatus.Unknown");
                    break;
            }
            return _Description;
        }
    }
}
