// Stands in for the Konnetic SIP library (its Konnetic.Common namespaces): the service imports
// these namespaces, so each holds the stand-in's own small helpers.
using System;
using System.Net;
using System.Net.Sockets;

namespace Konnetic.Common
{
    /// <summary>
    /// Random tokens for tags, branches and Call-IDs.
    /// </summary>
    internal static class Token
    {
        internal static string New()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }
    }
}

namespace Konnetic.Common.Net
{
    /// <summary>
    /// The address of this machine that a datagram to a destination leaves from.
    /// </summary>
    internal static class LocalAddress
    {
        internal static IPAddress Toward(IPAddress bound, IPEndPoint destination)
        {
            if (!bound.Equals(IPAddress.Any))
            {
                return bound;
            }
            // Connecting a UDP socket sends nothing; it only makes the system pick the route.
            using (Socket probe = new Socket(destination.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Connect(destination);
                return ((IPEndPoint)probe.LocalEndPoint).Address;
            }
        }
    }
}

namespace Konnetic.Common.Configuration
{
    /// <summary>
    /// Timer values of RFC 3261 the stand-in uses.
    /// </summary>
    internal static class SipTimers
    {
        /// <summary>Timer B/F: how long a request waits for its final answer when it has no Expires.</summary>
        internal const int DefaultExpiresSeconds = 32;
        /// <summary>How long a finished transaction is kept to absorb retransmissions.</summary>
        internal static readonly TimeSpan Linger = TimeSpan.FromSeconds(32);
    }
}

namespace Konnetic.Common.Forms.Configuration
{
    /// <summary>
    /// SipContactsConfiguration.cs imports this namespace and uses nothing from it; this class
    /// only makes the namespace exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
