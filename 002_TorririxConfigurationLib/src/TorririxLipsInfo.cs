namespace TorririxConfigurationLib
{
  using System.Collections.Generic;

  /// <summary>
  /// Call-manager type plus the addresses allowed to reach it.
  /// </summary>
  public class TorririxLipsInfo
  {
    /// <summary>
    /// Call Manager Type (1=SPA, 2=CUCM 3=Any)
    /// </summary>
    public CallManagerType Type { get; set; }
 
    /// <summary>
    /// Allowed IP addresses
    /// </summary>
    public List<TorririxAllowedIpAddr> AllowedIpAddr = new List<TorririxAllowedIpAddr>();

    public TorririxLipsInfo()
    {
      // Replaces the list already created by the field initializer, so every new instance starts
      // with an empty list.
      this.AllowedIpAddr = new List<TorririxAllowedIpAddr>();
    }

    /// <summary>
    /// String representation
    /// </summary>
    /// <returns> A string of the class</returns>
    public override string ToString()
    {
      // Reads four entries by index, so the list needs at least four items or this throws.
      return string.Format("Call Manager Type:{0} IPAddr1:{1} IP Addr1:{2} IP Addr3:{3} IP Addr4:{4}", this.Type, this.AllowedIpAddr[0], this.AllowedIpAddr[1], this.AllowedIpAddr[2], this.AllowedIpAddr[3]);
    }

    /// <summary>
    /// Equals test
    /// </summary>
    /// <param name="obj">The object to compare against</param>
    /// <returns>True if equal</returns>
    public override bool Equals(object obj)
    {
      if (obj == null || !(obj is TorririxLipsInfo))
      {
        return false;
      }

      // Equality compares the formatted text, so it depends on the type and on how the first four
      // addresses format. GetHashCode is not overridden to match.
      return this.ToString().Equals(obj.ToString());
    }
  }
} // TorririxConfigurationLib namespace
