/*
 * Wraps one allowed IP address string; two instances are equal when their strings match by ordinal
 * comparison.
 */
namespace TorririxConfigurationLib
{
    public class TorririxAllowedIpAddr
    {
        public string IPAddress { get; set; }

        public TorririxAllowedIpAddr()
        {
        }
        public TorririxAllowedIpAddr(string ip)
        {
            IPAddress = ip;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is TorririxAllowedIpAddr))
            {
                return false;
            }

            return this.IPAddress == ((TorririxAllowedIpAddr)obj).IPAddress;
        }
    }
}
