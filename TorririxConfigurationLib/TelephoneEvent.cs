/*
 * Maps keypad keys to values 0 to 11, digits first, and each Description gives the character
 * printed on the key.
 */
namespace TorririxConfigurationLib
{
  using System.ComponentModel;

  /// <summary>
  /// Telephone event values
  /// </summary>
  public enum TelephoneEvent : int
  {
    [Description("0")]
    T0 = 0,

    [Description("1")]
    T1 = 1,

    [Description("2")]
    T2 = 2,

    [Description("3")]
    T3 = 3,

    [Description("4")]
    T4 = 4,

    [Description("5")]
    T5 = 5,

    [Description("6")]
    T6 = 6,

    [Description("7")]
    T7 = 7,

    [Description("8")]
    T8 = 8,

    [Description("9")]
    T9 = 9,

    /// <summary>
    /// Star and pound come right after 9, so the values stay contiguous.
    /// </summary>
    [Description("*")]
    Star = 10,

    [Description("#")]
    Pound = 11,
  }
} // TorririxConfigurationLib namespace
