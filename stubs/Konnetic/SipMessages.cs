// Stands in for the Konnetic SIP library (SIP requests and responses, their parsing and writing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Konnetic.Common;
using Konnetic.Net.Transport;

namespace Konnetic.Signalling.Sip
{
    public enum SipStatusCode
    {
        Trying = 100,
        Ok = 200,
        MethodNotAllowed = 405,
        RequestTerminated = 487,
        Decline = 603
    }

    /// <summary>
    /// A SIP request or response: its header fields and body. ToString gives the message as sent.
    /// </summary>
    public abstract class SipMessage
    {
        public List<ViaHeaderField> ViaHeaders { get; private set; }
        public CallIdHeaderField CallId { get; internal set; }
        public ExpiresHeaderField Expires { get; set; }
        public byte[] Body { get; set; }
        internal FromHeaderField From { get; set; }
        internal ToHeaderField To { get; set; }
        internal CSeqHeaderField CSeq { get; set; }
        internal ContactHeaderField Contact { get; set; }
        internal ContentTypeHeaderField ContentType { get; set; }
        /// <summary>Where a received message came from; null for one made here.</summary>
        internal IPEndPoint Source { get; set; }

        protected SipMessage()
        {
            ViaHeaders = new List<ViaHeaderField>();
            Body = new byte[0];
        }

        /// <summary>
        /// Sets the field of the header's kind (a Via is added below the others).
        /// </summary>
        public void AddHeader(HeaderField header)
        {
            switch (header)
            {
                case ViaHeaderField via: ViaHeaders.Add(via); break;
                case FromHeaderField from: From = from; break;
                case ToHeaderField to: To = to; break;
                case ContactHeaderField contact: Contact = contact; break;
                case CallIdHeaderField callId: CallId = callId; break;
                case CSeqHeaderField cseq: CSeq = cseq; break;
                case ContentTypeHeaderField contentType: ContentType = contentType; break;
                case ExpiresHeaderField expires: Expires = expires; break;
            }
        }

        internal abstract string StartLine { get; }

        private string Head()
        {
            StringBuilder head = new StringBuilder(StartLine + "\r\n");
            IEnumerable<HeaderField> fields = ViaHeaders.Cast<HeaderField>()
                .Concat(new HeaderField[] { From, To, CallId, CSeq, Contact, ContentType, Expires });
            foreach (HeaderField field in fields.Where(f => f != null))
            {
                head.Append(field + "\r\n");
            }
            if (this is SipRequest)
            {
                head.Append("Max-Forwards: 70\r\n");
            }
            head.Append("Content-Length: " + Body.Length + "\r\n\r\n");
            return head.ToString();
        }

        internal byte[] ToBytes()
        {
            return Encoding.UTF8.GetBytes(Head()).Concat(Body).ToArray();
        }

        public override string ToString()
        {
            return Head() + Encoding.UTF8.GetString(Body);
        }

        /// <summary>
        /// Reads one datagram; a malformed one throws FormatException (or SipUriFormatException).
        /// </summary>
        internal static SipMessage Parse(byte[] data)
        {
            // Latin-1 keeps one character per byte, so the index found is the body's byte offset.
            int split = Encoding.GetEncoding("ISO-8859-1").GetString(data).IndexOf("\r\n\r\n", StringComparison.Ordinal);
            int headLength = split < 0 ? data.Length : split;
            int bodyStart = split < 0 ? data.Length : split + 4;
            // Folded header lines (starting with blanks) belong to the line before.
            string[] lines = Encoding.UTF8.GetString(data, 0, headLength)
                .Replace("\r\n ", " ").Replace("\r\n\t", " ").Split(new[] { "\r\n" }, StringSplitOptions.None);
            SipMessage message;
            string[] start = lines[0].Split(new[] { ' ' }, 3);
            if (start[0] == "SIP/2.0" && start.Length >= 2)
            {
                message = new SipResponse((SipStatusCode)int.Parse(start[1]), start.Length > 2 ? start[2] : string.Empty);
            }
            else if (start.Length == 3 && start[2] == "SIP/2.0")
            {
                message = SipRequest.Create(start[0], new SipUri(start[1]));
            }
            else
            {
                throw new FormatException("Not a SIP start line: " + lines[0]);
            }
            int contentLength = data.Length - bodyStart;
            foreach (string line in lines.Skip(1).Where(l => l.Length > 0))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    throw new FormatException("Not a header line: " + line);
                }
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || name == "l")
                {
                    contentLength = Math.Min(int.Parse(value), contentLength);
                }
                foreach (HeaderField field in HeaderField.Parse(name, value))
                {
                    message.AddHeader(field);
                }
            }
            if (message.ViaHeaders.Count == 0 || message.CallId == null || message.CSeq == null
                || message.From == null || message.To == null)
            {
                throw new FormatException("A SIP message lacks Via, From, To, Call-ID or CSeq.");
            }
            message.Body = data.Skip(bodyStart).Take(contentLength).ToArray();
            return message;
        }
    }

    /// <summary>
    /// A SIP request. One that came in has its server Transaction; one sent with
    /// SipCore.SendRequestDirect raises ResponseReceived for each answer and MessageExpired when no
    /// final answer comes within its Expires (32 s when it has none).
    /// </summary>
    public class SipRequest : SipMessage
    {
        private string responseTag;

        public string Method { get; private set; }
        public SipUri RequestUri { get; private set; }
        /// <summary>The server transaction of a received request; null for one made here.</summary>
        public ServerTransaction Transaction { get; internal set; }

        public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;
        public event EventHandler<MessageExpiredEventArgs> MessageExpired;

        internal SipRequest(string method, SipUri requestUri)
        {
            Method = method;
            RequestUri = requestUri;
        }

        internal static SipRequest Create(string method, SipUri requestUri)
        {
            switch (method)
            {
                case "INVITE": return new InviteRequest(requestUri);
                case "OPTIONS": return new OptionsRequest(requestUri);
                default: return new SipRequest(method, requestUri);
            }
        }

        /// <summary>
        /// A new out-of-dialog request to target from local (an anonymous From when null).
        /// </summary>
        internal static SipRequest CreateNew(string method, SipUri target, SipUri local)
        {
            SipRequest request = Create(method, target);
            request.From = new FromHeaderField(local ?? new SipUri("sip:anonymous@anonymous.invalid"));
            request.To = new ToHeaderField(target, null);
            request.CallId = new CallIdHeaderField(Token.New() + Token.New());
            request.CSeq = new CSeqHeaderField(1, method);
            return request;
        }

        internal override string StartLine
        {
            get { return Method + " " + RequestUri + " SIP/2.0"; }
        }

        /// <summary>The To tag this end gives in every response to this request.</summary>
        internal string ResponseTag
        {
            get { return responseTag ?? (responseTag = Token.New()); }
        }

        public void SendResponse(SipStatusCode code)
        {
            SendResponse(new SipResponse(this, code));
        }

        /// <summary>
        /// Sends a response through this received request's server transaction.
        /// </summary>
        public void SendResponse(SipResponse response)
        {
            if (Transaction == null)
            {
                throw new InvalidOperationException("Only a received request can be answered.");
            }
            Transaction.Core.SendResponse(response);
        }

        /// <summary>
        /// The ACK for a final response to this INVITE. The SipCore acknowledges error responses
        /// itself, so callers need this for a 2xx (sent to its Contact in a transaction of its own).
        /// </summary>
        public SipRequest CreateAck(SipResponse response)
        {
            bool success = (int)response.StatusCode < 300;
            SipRequest ack = CreateInDialog("ACK", success ? (response.Contact ?? (AddressHeaderField)response.To).Uri : RequestUri,
                From, response.To, CSeq.Number);
            if (!success)
            {
                ack.ViaHeaders.Add(ViaHeaders[0]);
            }
            return ack;
        }

        /// <summary>
        /// The BYE that ends the dialog this INVITE and its 2xx answer made, from whichever end
        /// this is: the caller (this INVITE was sent) or the called (this INVITE was received).
        /// </summary>
        public SipRequest CreateBye(SipResponse answer)
        {
            if (Transaction != null)
            {
                return CreateInDialog("BYE", (Contact ?? (AddressHeaderField)From).Uri,
                    new FromHeaderField(answer.To.Uri, answer.To.Tag), new ToHeaderField(From.Uri, From.Tag), CSeq.Number + 1);
            }
            return CreateInDialog("BYE", (answer.Contact ?? (AddressHeaderField)answer.To).Uri, From, answer.To, CSeq.Number + 1);
        }

        /// <summary>
        /// The CANCEL of this INVITE once sent (it shares the INVITE's Via branch).
        /// </summary>
        public SipRequest CreateCancel()
        {
            SipRequest cancel = CreateInDialog("CANCEL", RequestUri, From, To, CSeq.Number);
            cancel.ViaHeaders.Add(ViaHeaders[0]);
            return cancel;
        }

        private SipRequest CreateInDialog(string method, SipUri target, FromHeaderField from, ToHeaderField to, int number)
        {
            SipRequest request = new SipRequest(method, target);
            request.From = from;
            request.To = to;
            request.CallId = CallId;
            request.CSeq = new CSeqHeaderField(number, method);
            return request;
        }

        internal void OnResponseReceived(object sender, ResponseReceivedEventArgs args)
        {
            ResponseReceived?.Invoke(sender, args);
        }

        internal void OnMessageExpired(object sender)
        {
            MessageExpired?.Invoke(sender, new MessageExpiredEventArgs());
        }
    }

    public class InviteRequest : SipRequest
    {
        internal InviteRequest(SipUri requestUri) : base("INVITE", requestUri)
        {
        }

        public static InviteRequest CreateInviteRequest(SipUri target)
        {
            return (InviteRequest)CreateNew("INVITE", target, null);
        }
    }

    public class OptionsRequest : SipRequest
    {
        internal OptionsRequest(SipUri requestUri) : base("OPTIONS", requestUri)
        {
        }

        public static OptionsRequest CreateOptionsRequest(SipUri target, SipUri local)
        {
            return (OptionsRequest)CreateNew("OPTIONS", target, local);
        }
    }

    /// <summary>
    /// A SIP response. One made for a request copies its Via, From, To, Call-ID and CSeq; past
    /// 100 it gives the To a tag when the request's To has none (the same tag for every response
    /// to that request).
    /// </summary>
    public class SipResponse : SipMessage
    {
        private readonly string reason;

        public SipStatusCode StatusCode { get; private set; }
        /// <summary>The request this response answers; null for a received response.</summary>
        internal SipRequest Request { get; private set; }

        public SipResponse(SipRequest request, SipStatusCode code)
            : this(code, ReasonPhrase(code))
        {
            Request = request;
            ViaHeaders.AddRange(request.ViaHeaders);
            From = request.From;
            To = request.To.Tag != null || code == SipStatusCode.Trying
                ? request.To : new ToHeaderField(request.To.Uri, request.ResponseTag);
            CallId = request.CallId;
            CSeq = request.CSeq;
        }

        internal SipResponse(SipStatusCode code, string reason)
        {
            StatusCode = code;
            this.reason = reason;
        }

        /// <summary>"Ok" gives "OK"; other names are split into words ("Request Terminated").</summary>
        private static string ReasonPhrase(SipStatusCode code)
        {
            return code == SipStatusCode.Ok ? "OK"
                : string.Concat(code.ToString().Select((c, i) => i > 0 && char.IsUpper(c) ? " " + c : c.ToString()));
        }

        internal bool IsFinal
        {
            get { return (int)StatusCode >= 200; }
        }

        internal override string StartLine
        {
            get { return "SIP/2.0 " + (int)StatusCode + " " + reason; }
        }
    }
}
