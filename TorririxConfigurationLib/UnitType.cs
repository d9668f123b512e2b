/*
 * Lists unit kinds with display names; Su is zero and Group, Prompt and ExtNum follow as 1 to 3.
 */
namespace TorririxConfigurationLib
{
  using System.ComponentModel;

  /// <summary>
  /// Unit types
  /// </summary>
  public enum UnitType
  {
    [Description("Subscriber")]
    Su = 0,

    [Description("Group")]
    Group,

    [Description("Prompt")]
    Prompt,

    [Description("External Number")]
    ExtNum
  }
} // TorririxConfigurationLib namespace
