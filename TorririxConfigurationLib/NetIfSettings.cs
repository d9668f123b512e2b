/*
 * Holds the IP address, netmask, gateway and DNS of a network interface as strings, with equality
 * defined by the formatted text.
 */
using System;

namespace TorririxConfigurationLib
{
    public class NetIfSettings
    {
        public string IpAddress { get; set; }
        public string NetMask { get; set; }
        public string Gateway { get; set; }
        public string DNS { get; set; }

        public override string ToString()
        {
            return String.Format("IP:{0} NetMask:{1} Gateway:{2} DNS:{3}", IpAddress, NetMask, Gateway, DNS);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is NetIfSettings))
            {
                return false;
            }
            // Equal when all four strings match; null properties format as empty, so null and ""
            // compare equal.
            return this.ToString().Equals(obj.ToString());
        }
    }
}
