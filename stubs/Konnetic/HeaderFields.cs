// Stands in for the Konnetic SIP library (its header field classes).
using System;
using System.Collections.Generic;
using System.Linq;
using Konnetic.Common;

namespace Konnetic.Signalling.Sip
{
    /// <summary>
    /// One header line of a SIP message; ToString gives the line as written.
    /// </summary>
    public abstract class HeaderField
    {
        internal abstract string Name { get; }
        internal abstract string Value { get; }

        public override string ToString()
        {
            return Name + ": " + Value;
        }

        /// <summary>
        /// The fields of one received header line (a Via line may hold several); none for a header
        /// the stand-in does not know.
        /// </summary>
        internal static IEnumerable<HeaderField> Parse(string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "v":
                case "via":
                    return value.Split(',').Select(v => (HeaderField)new ViaHeaderField(v.Trim()));
                case "f":
                case "from":
                    return new[] { AddressHeaderField.Parse(value, (uri, tag) => new FromHeaderField(uri, tag)) };
                case "t":
                case "to":
                    return new[] { AddressHeaderField.Parse(value, (uri, tag) => new ToHeaderField(uri, tag)) };
                case "m":
                case "contact":
                    return value.Trim() == "*" ? new HeaderField[0]
                        : new[] { AddressHeaderField.Parse(value, (uri, tag) => new ContactHeaderField(uri)) };
                case "i":
                case "call-id":
                    return new[] { new CallIdHeaderField(value.Trim()) };
                case "cseq":
                    string[] parts = value.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2)
                    {
                        throw new FormatException("Invalid CSeq: " + value);
                    }
                    return new[] { new CSeqHeaderField(int.Parse(parts[0]), parts[1]) };
                case "c":
                case "content-type":
                    return new[] { new ContentTypeHeaderField(value.Trim()) };
                case "expires":
                    return new[] { new ExpiresHeaderField(int.Parse(value.Trim())) };
                default:
                    return new HeaderField[0];
            }
        }
    }

    /// <summary>
    /// "Via: SIP/2.0/UDP host:port;branch=...". A received Via is written back as it came.
    /// </summary>
    public class ViaHeaderField : HeaderField
    {
        private readonly string value;

        public HostPort SentBy { get; private set; }
        internal string Branch { get; private set; }

        internal ViaHeaderField(HostPort sentBy, string branch)
            : this("SIP/2.0/UDP " + sentBy + ";branch=" + branch)
        {
        }

        internal ViaHeaderField(string value)
        {
            this.value = value;
            string[] parts = value.Split(';');
            string[] protocolAndHost = parts[0].Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (protocolAndHost.Length != 2 || !protocolAndHost[0].StartsWith("SIP/2.0/", StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException("Invalid Via: " + value);
            }
            SentBy = HostPort.Parse(protocolAndHost[1], value);
            Branch = parts.Skip(1).Select(p => p.Trim())
                .Where(p => p.StartsWith("branch=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring(7)).FirstOrDefault();
        }

        internal override string Name { get { return "Via"; } }
        internal override string Value { get { return value; } }
    }

    /// <summary>
    /// A header holding a URI and maybe a tag: From, To, Contact.
    /// </summary>
    public abstract class AddressHeaderField : HeaderField
    {
        internal SipUri Uri { get; private set; }
        internal string Tag { get; private set; }

        protected AddressHeaderField(SipUri uri, string tag)
        {
            Uri = uri;
            Tag = tag;
        }

        internal override string Value
        {
            get { return "<" + Uri + ">" + (Tag == null ? string.Empty : ";tag=" + Tag); }
        }

        /// <summary>
        /// Reads "Name &lt;uri&gt;;tag=x" or "uri;tag=x"; the display name and other parameters are dropped.
        /// </summary>
        internal static HeaderField Parse(string value, Func<SipUri, string, HeaderField> make)
        {
            string uri;
            string parameters;
            int open = value.IndexOf('<');
            int close = value.IndexOf('>', Math.Max(open, 0));
            if (open >= 0 && close > open)
            {
                uri = value.Substring(open + 1, close - open - 1);
                parameters = value.Substring(close + 1);
            }
            else
            {
                int semi = value.IndexOf(';');
                uri = semi < 0 ? value : value.Substring(0, semi);
                parameters = semi < 0 ? string.Empty : value.Substring(semi);
            }
            string tag = parameters.Split(';').Select(p => p.Trim())
                .Where(p => p.StartsWith("tag=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring(4)).FirstOrDefault();
            return make(new SipUri(uri), tag);
        }
    }

    public class FromHeaderField : AddressHeaderField
    {
        /// <summary>A From with a new tag.</summary>
        public FromHeaderField(SipUri uri) : base(uri, Token.New())
        {
        }

        internal FromHeaderField(SipUri uri, string tag) : base(uri, tag)
        {
        }

        internal override string Name { get { return "From"; } }
    }

    public class ToHeaderField : AddressHeaderField
    {
        internal ToHeaderField(SipUri uri, string tag) : base(uri, tag)
        {
        }

        internal override string Name { get { return "To"; } }
    }

    public class ContactHeaderField : AddressHeaderField
    {
        public ContactHeaderField(SipUri uri) : base(uri, null)
        {
        }

        internal override string Name { get { return "Contact"; } }
    }

    public class CallIdHeaderField : HeaderField
    {
        public string CallId { get; set; }

        internal CallIdHeaderField(string callId)
        {
            CallId = callId;
        }

        internal override string Name { get { return "Call-ID"; } }
        internal override string Value { get { return CallId; } }
    }

    public class CSeqHeaderField : HeaderField
    {
        internal int Number { get; private set; }
        internal string Method { get; private set; }

        internal CSeqHeaderField(int number, string method)
        {
            Number = number;
            Method = method;
        }

        internal override string Name { get { return "CSeq"; } }
        internal override string Value { get { return Number + " " + Method; } }
    }

    public class ContentTypeHeaderField : HeaderField
    {
        private readonly string mediaType;

        /// <summary>Content-Type: application/sdp.</summary>
        public ContentTypeHeaderField() : this("application/sdp")
        {
        }

        internal ContentTypeHeaderField(string mediaType)
        {
            this.mediaType = mediaType;
        }

        internal override string Name { get { return "Content-Type"; } }
        internal override string Value { get { return mediaType; } }
    }

    /// <summary>
    /// Expires in seconds; on a request the SipCore sends, also how long it waits for the answer.
    /// </summary>
    public class ExpiresHeaderField : HeaderField
    {
        internal int Seconds { get; private set; }

        public ExpiresHeaderField(int seconds)
        {
            Seconds = seconds;
        }

        internal override string Name { get { return "Expires"; } }
        internal override string Value { get { return Seconds.ToString(); } }
    }
}
