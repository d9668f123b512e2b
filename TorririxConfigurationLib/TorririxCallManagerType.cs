/*
 * Gives the localized display name of a CallManagerType.
 */
namespace TorririxConfigurationLib
{
    public static class TorririxCallManagerType
    {
        public static string Description(this CallManagerType cmt)
        {
            string ret = string.Empty;
            // Values other than SPA8800 and CUCM return an empty string.
            switch (cmt)
            {
                case CallManagerType.SPA8800:
                    ret = Translator.Lang.GetString("@Torririx_Call_Manager_Type1");
                    break;
                case CallManagerType.CUCM:
                    ret = Translator.Lang.GetString("@Torririx_Call_Manager_Type2"); 
                    break;
            }
            return ret;
        }
    }
}
