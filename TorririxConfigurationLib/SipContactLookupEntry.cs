namespace TorririxConfigurationLib
{
    /// <summary>
    /// Two entries are equal when their formatted text matches, so this relies on how TorririxUnit
    /// formats itself.
    /// </summary>
    public class SipContactLookupEntry
    {
        public string Alias { get; set; }
        public TorririxUnit Unit { get; set; }

        public override string ToString()
        {
            return string.Format("Alias: {0} Unit:{1}", Alias, Unit);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is SipContactLookupEntry))
            {
                return false;
            }
            return this.ToString().Equals(obj.ToString());
        }
    }
}
