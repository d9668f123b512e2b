using System;

namespace TorririxConfigurationLib
{
    /// <summary>
    /// Describes a SIP resource by alias, host, port and type, with equality defined by its
    /// formatted text.
    /// </summary>
    public  class TorririxSipResourceInfo
    {
        public  string Alias { get; set; }

        public  string Host { get; set; }

        public  int Port { get; set; }

        public  TorririxSipResourceType Type { get; set; }

        public override string ToString()
        {
            return String.Format("Alias:{0} Host:{1} Port:{2} Type:{3}", this.Alias, this.Host, this.Port, this.Type);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is TorririxSipResourceInfo))
                return false;
            // Equality compares ToString output, so instances with the same four property values
            // are equal, and a null Alias or Host equals an empty one because both format as
            // nothing.
            return this.ToString().Equals(obj.ToString());
        }
    }
}
