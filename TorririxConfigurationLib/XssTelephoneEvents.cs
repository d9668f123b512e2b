/*
 * Gives keypad key codes: digits 0 to 9 are 128 to 137, star is 142 and pound is 143. An unknown
 * key is 0, which is also the enum's default value.
 */
namespace TorririxConfigurationLib
{
  using System.ComponentModel;

  public enum XssTelephoneEvents
  {
    [Description("0")]
    TE_0 = 128,

    [Description("1")]
    TE_1 = 129,

    [Description("2")]
    TE_2 = 130,

    [Description("3")]
    TE_3 = 131,

    [Description("4")]
    TE_4 = 132,

    [Description("5")]
    TE_5 = 133,

    [Description("6")]
    TE_6 = 134,

    [Description("7")]
    TE_7 = 135,

    [Description("8")]
    TE_8 = 136,

    [Description("9")]
    TE_9 = 137,

    /// <summary>
    /// Codes 138 to 141 have no member, so star does not follow 9 directly.
    /// </summary>
    [Description("*")]
    TE_STAR = 142,

    [Description("#")]
    TE_POUND = 143,

    [Description("")]
    KEYPAD_UNKNOWN_KEY = 0,
  }
} // namespace TorririxConfigurationLib
