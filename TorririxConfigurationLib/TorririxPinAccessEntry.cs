/*
 * Pairs an alias with a numeric PIN; equality compares the formatted text of both.
 */
namespace TorririxConfigurationLib
{
    public class TorririxPinAccessEntry
    {
        public string Alias { get; set; }
        public int Pin { get; set; }

        public TorririxPinAccessEntry()
        {
        }

        public TorririxPinAccessEntry(string alias, int pin)
        {
            Alias = alias;
            Pin = pin;
        }

        public override string ToString()
        {
            return string.Format("Alias:{0} Pin:{1}", Alias, Pin);
        }

        public override bool Equals(object obj)
        {
            // object.Equals here is reference equality, a quick exit for the same instance.
            if (base.Equals(obj))
            {
                return true;
            }

            if (obj == null || !(obj is TorririxPinAccessEntry))
            {
                return false;
            }
            // Alias "a" with Pin 1 formats as "Alias:a Pin:1"; entries are equal only when both
            // parts match exactly.
            return this.ToString().Equals(obj.ToString());
        }
    }
}
