/*
 * Maps each telephone event to a localized key label.
 */
namespace TorririxConfigurationLib
{
    public static class XssTelephoneEventsExtension
    {
        public static string Description(this XssTelephoneEvents xte)
        {
            string ret = string.Empty;
            switch (xte)
            {
                // Resource keys are numbered from 1 while digits start at 0, so TE_0 uses KEY_1,
                // TE_9 uses KEY_10, star KEY_11 and pound KEY_12.
                case XssTelephoneEvents.TE_0:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_1");
                    break;
                case XssTelephoneEvents.TE_1:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_2");
                    break;
                case XssTelephoneEvents.TE_2:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_3");
                    break;
                case XssTelephoneEvents.TE_3:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_4");
                    break;
                case XssTelephoneEvents.TE_4:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_5");
                    break;
                case XssTelephoneEvents.TE_5:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_6");
                    break;
                case XssTelephoneEvents.TE_6:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_7");
                    break;
                case XssTelephoneEvents.TE_7:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_8");
                    break;
                case XssTelephoneEvents.TE_8:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_9");
                    break;
                case XssTelephoneEvents.TE_9:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_10");
                    break;
                case XssTelephoneEvents.TE_STAR:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_11");
                    break;
                case XssTelephoneEvents.TE_POUND:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_12");
                    break;
                // Any other event gets the same label as TE_0.
                default:
                    ret = Translator.Lang.GetString("@Xss_Telephone_KEY_1");
                    break;
            }
            return ret;
        }
    }
}
