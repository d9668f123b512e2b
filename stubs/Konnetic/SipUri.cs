// Stands in for the Konnetic SIP library (SIP URIs and the host:port of a Via).
using System;
using System.Linq;

namespace Konnetic.Signalling.Sip
{
    /// <summary>
    /// Thrown for a text that is not a valid sip: or sips: URI.
    /// </summary>
    public class SipUriFormatException : FormatException
    {
        public SipUriFormatException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A sip: URI, "sip:user@host:port;params", checked when it is made.
    /// </summary>
    public class SipUri
    {
        /// <summary>Characters RFC 3261 allows unescaped in the user part.</summary>
        private const string UserMarks = "-_.!~*'()&=+$,;?/";

        private readonly string text;

        /// <summary>The user part, as written (null when the URI has none).</summary>
        public string User { get; private set; }

        public SipUri(string uri)
        {
            text = (uri ?? string.Empty).Trim();
            int colon = text.IndexOf(':');
            string scheme = colon > 0 ? text.Substring(0, colon).ToLowerInvariant() : string.Empty;
            if (scheme != "sip" && scheme != "sips")
            {
                throw new SipUriFormatException("Not a sip URI: " + text);
            }
            string rest = text.Substring(colon + 1);
            int at = rest.IndexOf('@');
            if (at >= 0)
            {
                User = rest.Substring(0, at);
                if (!IsValidUser(User))
                {
                    throw new SipUriFormatException("Invalid user part in " + text);
                }
                rest = rest.Substring(at + 1);
            }
            int end = rest.IndexOfAny(new[] { ';', '?' });
            HostPort.Parse(end < 0 ? rest : rest.Substring(0, end), text);
        }

        private static bool IsValidUser(string user)
        {
            if (user.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < user.Length; i++)
            {
                char c = user[i];
                if (c == '%')
                {
                    if (i + 2 >= user.Length || !Uri.IsHexDigit(user[i + 1]) || !Uri.IsHexDigit(user[i + 2]))
                    {
                        return false;
                    }
                    i += 2;
                }
                else if (!(c < 128 && char.IsLetterOrDigit(c)) && UserMarks.IndexOf(c) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// A host and an optional port, as in a Via's sent-by.
    /// </summary>
    public class HostPort
    {
        public string AddressText { get; private set; }
        /// <summary>Null when no port is written.</summary>
        public int? Port { get; private set; }

        internal HostPort(string addressText, int? port)
        {
            AddressText = addressText;
            Port = port;
        }

        /// <summary>
        /// Parses "host", "host:port" or "[v6]:port"; a bad one throws SipUriFormatException naming
        /// the text it came from.
        /// </summary>
        internal static HostPort Parse(string value, string source)
        {
            string host = value.Trim();
            string port = null;
            int close = host.StartsWith("[") ? host.IndexOf(']') : -1;
            int colon = host.LastIndexOf(':');
            if (colon > close)
            {
                port = host.Substring(colon + 1);
                host = host.Substring(0, colon);
            }
            bool hostOk = close > 0
                ? close == host.Length - 1
                : host.Length > 0 && host.All(c => (c < 128 && char.IsLetterOrDigit(c)) || c == '.' || c == '-');
            int number = 0;
            if (!hostOk || (port != null && (!int.TryParse(port, out number) || number < 0 || number > 65535)))
            {
                throw new SipUriFormatException("Invalid host or port in " + source);
            }
            return new HostPort(host, port == null ? (int?)null : number);
        }

        public override string ToString()
        {
            return Port == null ? AddressText : AddressText + ":" + Port;
        }
    }
}
