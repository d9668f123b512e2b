// Stand-in for WMI (System.Management), the Windows machine's adapter inventory and configuration,
// which Mono lacks. Only what TorririxNetAdapterManager calls: the Win32_NetworkAdapter and
// Win32_NetworkAdapterConfiguration instances are made from this machine's own interfaces (one
// per interface that has a MAC; IPv4 addresses only), and InvokeMethod changes nothing: like the
// tools in stubs/bin it appends one line (class, MAC, method) to $TALLENIA_TOOL_LOG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        /// <summary>
        /// Every path gets the same adapter-shaped instances, whatever class it names.
        /// System.Management returns the instances of the class the path names.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                if (mac.Length == 0)
                {
                    continue;
                }
                IPInterfaceProperties ip = nic.GetIPProperties();
                UnicastIPAddressInformation[] addresses = ip.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
                var properties = new Dictionary<string, object>
                {
                    { "MACAddress", string.Join(":", mac.Select(b => b.ToString("X2"))) },
                    { "Description", nic.Description },
                    { "NetConnectionID", nic.Name },
                    { "PhysicalAdapter", nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet },
                    { "IPEnabled", addresses.Length > 0 },
                    { "IPAddress", addresses.Select(a => a.Address.ToString()).ToArray() },
                    { "IPSubnet", addresses.Select(a => a.IPv4Mask.ToString()).ToArray() },
                    { "DefaultIPGateway", ip.GatewayAddresses.Select(g => g.Address.ToString()).ToArray() },
                    { "DNSServerSearchOrder", ip.DnsAddresses.Select(d => d.ToString()).ToArray() }
                };
                instances.Add(new ManagementObject(className, properties));
            }
            return new ManagementObjectCollection(instances);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly string className;
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(string className, Dictionary<string, object> properties)
        {
            this.className = className;
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException in this stub. System.Management
            // throws ManagementException instead.
            get { return properties[propertyName]; }
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            string log = Environment.GetEnvironmentVariable("TALLENIA_TOOL_LOG") ?? "/tmp/tallenia-tools.log";
            File.AppendAllText(log, className + " " + properties["MACAddress"] + " " + methodName + "\n");
            return 0u;
        }
    }
}
