using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TalleNia.Tests
{
    /// <summary>
    /// A SIP gateway played in raw SIP text over UDP on 127.0.0.2 (or another address), talking to
    /// the service's SIP port on 127.0.0.1. It answers OPTIONS with 200 OK while AnswersOptions is
    /// set and queues every other message it gets.
    /// </summary>
    public class SipTestPeer : IDisposable
    {
        public const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.2\r\ns=-\r\nc=IN IP4 127.0.0.2\r\nt=0 0\r\nm=audio 30000 RTP/AVP 0\r\n";
        private readonly UdpClient udp;
        private readonly string address;
        private readonly IPEndPoint service;
        private readonly BlockingCollection<string> received = new BlockingCollection<string>();
        public volatile bool AnswersOptions = true;
        private uint rtpTimestamp;
        private byte rtpSequence;

        public SipTestPeer(int servicePort, string address = "127.0.0.2")
        {
            this.address = address;
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), 0));
            service = new IPEndPoint(IPAddress.Loopback, servicePort);
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; }
        }

        private void Receive()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    string message = Encoding.UTF8.GetString(udp.Receive(ref from));
                    if (!message.StartsWith("OPTIONS "))
                    {
                        received.Add(message);
                    }
                    else if (AnswersOptions)
                    {
                        Send(Response(message, "200 OK"));
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        public void Send(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            udp.Send(data, data.Length, service);
        }

        /// <summary>
        /// A request in a call from this peer; an INVITE carries an SDP offer.
        /// </summary>
        public string Request(string method, string user, string callId, string branch, int cseq, string toTag = null)
        {
            string body = method == "INVITE" ? Sdp : "";
            return method + " sip:" + user + "@127.0.0.1:" + service.Port + " SIP/2.0\r\n" +
                   "Via: SIP/2.0/UDP " + address + ":" + Port + ";branch=z9hG4bK" + branch + "\r\n" +
                   "From: <sip:gw@" + address + ">;tag=peer\r\n" +
                   "To: <sip:" + user + "@127.0.0.1>" + (toTag == null ? "" : ";tag=" + toTag) + "\r\n" +
                   "Call-ID: " + callId + "\r\n" +
                   "CSeq: " + cseq + " " + method + "\r\n" +
                   "Contact: <sip:gw@" + address + ":" + Port + ">\r\n" +
                   (body == "" ? "" : "Content-Type: application/sdp\r\n") +
                   "Content-Length: " + body.Length + "\r\n\r\n" + body;
        }

        /// <summary>
        /// A response to a received request (its Via, From, Call-ID and CSeq; the To gets a tag).
        /// </summary>
        public static string Response(string request, string status, string body = "")
        {
            return "SIP/2.0 " + status + "\r\n" +
                   string.Join("", new[] { "Via", "From", "Call-ID", "CSeq" }.Select(h => h + ": " + Header(request, h) + "\r\n")) +
                   "To: " + Header(request, "To") + ";tag=gw\r\n" +
                   "Contact: <sip:gw@127.0.0.2>\r\n" +
                   (body == "" ? "" : "Content-Type: application/sdp\r\n") +
                   "Content-Length: " + body.Length + "\r\n\r\n" + body;
        }

        public static string Header(string message, string name)
        {
            return message.Split(new[] { "\r\n" }, StringSplitOptions.None)
                .Where(line => line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                .Select(line => line.Substring(name.Length + 1).Trim()).First();
        }

        /// <summary>
        /// The next message received whose first line starts with the given text (others are
        /// skipped); fails after 10 s.
        /// </summary>
        public string Expect(string start)
        {
            string message;
            do
            {
                Assert.True(received.TryTake(out message, 10000), "nothing starting with " + start);
            }
            while (!message.StartsWith(start));
            return message;
        }

        /// <summary>
        /// Presses keys (0-9, *, #) on the phone: for each, RTP telephone-events (RFC 4733) to the
        /// service's media port, a start packet and three end packets, as phones send them.
        /// </summary>
        public void SendDigits(string digits, int mediaPort)
        {
            using (var rtp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                foreach (char key in digits)
                {
                    rtpTimestamp += 1000;
                    for (int i = 0; i < 4; i++)
                    {
                        byte[] packet = new byte[16];
                        packet[0] = 0x80;
                        packet[1] = 101;
                        packet[3] = (byte)rtpSequence++;
                        BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)rtpTimestamp)).CopyTo(packet, 4);
                        packet[12] = (byte)(key == '*' ? 10 : key == '#' ? 11 : key - '0');
                        packet[13] = (byte)(i == 0 ? 10 : 0x80 | 10);
                        packet[15] = (byte)(i == 0 ? 0 : 160);
                        rtp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, mediaPort));
                        Thread.Sleep(i == 0 ? 60 : 10);
                    }
                    Thread.Sleep(150);
                }
            }
        }

        public void Dispose()
        {
            udp.Close();
        }
    }
}
