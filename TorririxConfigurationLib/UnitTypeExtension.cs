/*
 * Maps a UnitType to its localized label.
 */
namespace TorririxConfigurationLib
{
    public static class UnitTypeExtension
    {
        public static string Description(this UnitType ut)
        {
            string ret = string.Empty;
            switch (ut)
            {
                case UnitType.Su:
                    ret = Translator.Lang.GetString("@UnitType_KEY_1");
                    break;
                case UnitType.Group:
                    ret = Translator.Lang.GetString("@UnitType_KEY_2");
                    break;
                case UnitType.Prompt:
                    ret = Translator.Lang.GetString("@UnitType_KEY_3");
                    break;
                // Values other than Su, Group and Prompt show the Su label.
                default:
                    ret = Translator.Lang.GetString("@UnitType_KEY_1");
                    break;
            }
            return ret;
        }
    }
}
