namespace TorririxConfigurationLib
{
  using System.Collections.Generic;
  using System.Linq;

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
      // Shows the first four entries; a missing one shows empty.
      return string.Format("Call Manager Type:{0} IPAddr1:{1} IP Addr1:{2} IP Addr3:{3} IP Addr4:{4}", this.Type, this.AllowedIpAddr.ElementAtOrDefault(0), this.AllowedIpAddr.ElementAtOrDefault(1), this.AllowedIpAddr.ElementAtOrDefault(2), this.AllowedIpAddr.ElementAtOrDefault(3));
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
