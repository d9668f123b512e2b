/*
 * Maps a DtmfButtonPressLength to its localized display text through Translator.Lang.
 */
namespace TorririxConfigurationLib
{
    public static class DtmfButtonPressLengthExtension
    {
        public static string Description(this DtmfButtonPressLength dbpl)
        {
            string ret = string.Empty;
            switch (dbpl)
            {
                case DtmfButtonPressLength.Short:
                    ret = Translator.Lang.GetString("@DtmfButtonPressLength_Short");
                    break;
                case DtmfButtonPressLength.Long:
                    ret = Translator.Lang.GetString("@DtmfButtonPressLength_Long");
                    break;
                // Any value other than Short or Long falls back to the Short text, using the same
                // resource key.
                default: 
                    ret = Translator.Lang.GetString("@DtmfButtonPressLength_Short");
                    break;
            }
            return ret;
        }
    }
}
