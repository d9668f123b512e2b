namespace TorririxConfigurationLib
{
  using System.ComponentModel;

  /// <summary>
  /// Specifies the length of a DTMF button press (short or long)
  /// </summary>
  public enum DtmfButtonPressLength
  {
    /// <summary>
    /// The Description text is the display label for each value.
    /// </summary>
    [Description("Short")]
    Short,

    [Description("Long")]
    Long
  }
} // namespace TorririxConfigurationLib
