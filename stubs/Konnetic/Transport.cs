// Stands in for the Konnetic SIP library (its Konnetic.Net.Transport namespace).
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Konnetic.Net.Transport
{
    /// <summary>
    /// The transports a SipCore can listen on; the stand-in has UDP only.
    /// </summary>
    public enum TransportProtocol
    {
        Udp
    }

    /// <summary>
    /// Where a message is sent: an address, a port and a transport.
    /// </summary>
    public class DestinationTuple
    {
        internal IPEndPoint EndPoint { get; private set; }

        public DestinationTuple(string host, int port, TransportProtocol protocol)
        {
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            EndPoint = new IPEndPoint(address, port);
        }

        public DestinationTuple(IPEndPoint endPoint, TransportProtocol protocol)
        {
            EndPoint = endPoint;
        }
    }

    /// <summary>
    /// The address and port a message came from.
    /// </summary>
    public class TransportAddress
    {
        public string Address { get; private set; }
        public int Port { get; private set; }

        internal TransportAddress(IPEndPoint endPoint)
        {
            Address = endPoint.Address.ToString();
            Port = endPoint.Port;
        }
    }

    /// <summary>
    /// Raised for every datagram the SipCore receives, before it is parsed.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
    }
}
