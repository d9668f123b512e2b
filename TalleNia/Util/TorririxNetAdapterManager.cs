/*
 * Maps numbered LAN ports to physical network adapters and changes their address settings through
 * WMI and netsh. When the single instance is created, it asks WMI for the MAC addresses of the
 * physical adapters and sorts them by numeric value, so LAN1 is the adapter with the lowest MAC,
 * LAN2 the next, and so on. Port-based calls turn the port into a MAC through that table, then act
 * on the adapter whose WMI record carries that MAC. Setting an address first checks whether the
 * adapter already has the requested values; otherwise it runs two netsh commands against the
 * adapter's connection name. The table is filled when the instance is created and again only when
 * PopulateLanToMac is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using TorririxConfigurationLib;

namespace TalleNia.Util
{
    public class TorririxNetAdapterManager
    {
        /// <summary>
        /// Created on the first GetInstance call and kept for later calls.
        /// </summary>
        static TorririxNetAdapterManager instance = null;

        private const string SET_IP_COMMAND = "netsh";
        /// <summary>
        /// The placeholders are, in order: connection name, address, mask and gateway.
        /// </summary>
        private const string SET_IP_TEMPLATE = "interface ip set address \"{0}\" static {1} {2} {3} 1";
        private const string SET_DNS_TEMPLATE = "interface ip set dns \"{0}\" static {1} primary";

        /// <summary>
        /// MAC strings in WMI's colon form, sorted by numeric value; index 0 is LAN1.
        /// </summary>
        List<string> LanToMac = new List<string>();

        TorririxNetAdapterManager()
        {
            PopulateLanToMac();
        }

        public void PopulateLanToMac()
        {
            // Hex text such as "00:1A:2B:3C:4D:5E" loses its colons and is parsed base 16, giving
            // 0x001A2B3C4D5E, so addresses compare as numbers.
            string[] macAddresses = ListMacAddresses().ToArray();
            // and convert it into an easily comparable syntax
            ulong[] sortableMacAddresses = new ulong[macAddresses.Length];
            for (int i = 0; i < macAddresses.Length; i++)
            {
                sortableMacAddresses[i] = Convert.ToUInt64(macAddresses[i].Replace(":", ""), 16);
            }

            // create the dictionary for mac to numerical mapping
            Dictionary<ulong, string> pairedMacAddress = new Dictionary<ulong, string>();
            for (int i = 0; i < macAddresses.Length; i++)
            {
                // Two adapters reporting the same MAC would make Add throw, because the numeric
                // value is the key.
                pairedMacAddress.Add(sortableMacAddresses[i], macAddresses[i]);
            }

            // sort the list
            List<ulong> sortedMacAddresses = new List<ulong>(pairedMacAddress.Keys);
            sortedMacAddresses.Sort();

            // and place it into the Lan to Mac table
            LanToMac.Clear();
            foreach (ulong key in sortedMacAddresses)
            {
                LanToMac.Add(pairedMacAddress[key]);
            }
        }

        public static TorririxNetAdapterManager GetInstance()
        {
            // The first call builds the instance, and its constructor runs the WMI query that
            // fills LanToMac.
            return (instance != null) ? instance : instance = new TorririxNetAdapterManager();
        }

        public List<String> ListAdapters()
        {
            List<string> ret = new List<string>();
            ManagementClass networkAdapters = new ManagementClass("Win32_NetworkAdapter");
            ManagementObjectCollection tmpMOC = networkAdapters.GetInstances();
            foreach (ManagementObject mo in tmpMOC)
            {
                // A missing PhysicalAdapter value counts as false, so such adapters are skipped.
                if ((bool)(mo["PhysicalAdapter"] ?? false))
                {
                    // Each entry reads "description,MAC,connection name"; GetInterfaceName runs
                    // its own WMI query for every adapter listed.
                    ret.Add((string)mo["Description"] + "," + (string)mo["MACAddress"] + "," + GetInterfaceName((string)mo["MACAddress"]));
                }
            }
            return ret;
        }

        public List<String> ListMacAddresses()
        {
            List<string> ret = new List<string>();
            ManagementClass networkAdapters = new ManagementClass("Win32_NetworkAdapter");
            ManagementObjectCollection tmpMOC = networkAdapters.GetInstances();
            foreach (ManagementObject mo in tmpMOC)
            {
                if ((bool)(mo["PhysicalAdapter"] ?? false))
                {
                    ret.Add((string)mo["MACAddress"]);
                }
            }
            return ret;
        }

        public bool SetIpAddress(int lanPort, NetIfSettings ns)
        {
            try
            {
                // Any exception, including one from a null ns, gives false.
                return SetIpAddress(lanPort, ns.IpAddress, ns.NetMask, ns.Gateway, ns.DNS);
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool SetIpAddress(int lanPort, string ipAddress, string netMask, string gateway, string dns)
        {
            bool ret = false;
            // Ports are 1-based: port 1 reads LanToMac[0]; 0, negatives or a port past the table
            // give false with nothing changed.
            if (lanPort > 0 && lanPort <= LanToMac.Count)
            {
                string mac = LanToMac[lanPort - 1];
                if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN]) TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "Found MAC for LAN{0} = {1}", lanPort, mac);
                ret = SetIpAddress(mac, ipAddress, netMask, gateway, dns);
            }
            return ret;
        }

        public string GetInterfaceName(string macAddr)
        {
            ManagementClass networkAdapters = new ManagementClass("Win32_NetworkAdapter");
            ManagementObjectCollection tmpMOC = networkAdapters.GetInstances();
            foreach (ManagementObject mo in tmpMOC)
            {
                if ((bool)(mo["PhysicalAdapter"] ?? false))
                {
                    if (((string)mo["MACAddress"]).Equals(macAddr))
                    {
                        // The connection name, as netsh expects in its interface argument.
                        return (string)mo["NetConnectionID"];
                    }
                }
            }
            // Null when no physical adapter has this MAC.
            return null;
        }

        private static bool IsSafeArgument(string value)
        {
            // Null or empty passes; any other value passes only without spaces, tabs, line breaks
            // or double quotes, so it cannot split into several netsh arguments or close the
            // quoted name.
            return string.IsNullOrEmpty(value) || value.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '"' }) < 0;
        }

        public bool SetIpAddress(string adapterMac, string ipAddress, string netMask, string gateway, string dns)
        {
            ManagementClass networkAdapterConfiguration = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection networkAdapterConfigurations = networkAdapterConfiguration.GetInstances();
            foreach (ManagementObject networkAdapter in networkAdapterConfigurations)
            {
                // The match is exact string equality, so adapterMac must be in the same colon form
                // WMI reports, as LanToMac entries are.
                if (networkAdapter["MACAddress"] != null && ((string)networkAdapter["MACAddress"]).Equals(adapterMac))
                {
                    // Only the first entry of each array is compared. An adapter on DHCP or without
                    // a gateway or DNS server has a null or empty array there, which differs.
                    if (
                        string.Equals(((string[])networkAdapter["IPAddress"])?.FirstOrDefault(), ipAddress)
                         && string.Equals(((string[])networkAdapter["DefaultIPGateway"])?.FirstOrDefault(), gateway)
                         && string.Equals(((string[])networkAdapter["DNSServerSearchOrder"])?.FirstOrDefault(), dns)
                         && string.Equals(((string[])networkAdapter["IPSubnet"])?.FirstOrDefault(), netMask))
                    {
                        if (TorririxDebug.GetInstance()[DebugLvl.TORRIRIX_GEN]) TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_GEN, "mac address already has these values.");
                        // True only when the adapter already has all four requested values; no
                        // command runs then.
                        return true;
                    }
                }
            }

            if (!IsSafeArgument(ipAddress) || !IsSafeArgument(netMask) || !IsSafeArgument(gateway) || !IsSafeArgument(dns))
            {
                return false;
            }

            string interfaceName = GetInterfaceName(adapterMac);
            // Without a connection name, no command is run and the result is false.
            if (interfaceName == null)
            {
                return false;
            }

            Process p = new Process();
            p.StartInfo.FileName = SET_IP_COMMAND;
            // The trailing "1" in the template is the gateway metric. The DNS command runs only
            // after the address command has exited, and either one failing gives false.
            p.StartInfo.Arguments = string.Format(SET_IP_TEMPLATE, interfaceName, ipAddress, netMask, gateway);
            p.Start();
            p.WaitForExit();
            // Exit code 0 counts as success for netsh.
            bool ret = p.ExitCode == 0;
            p.Dispose();
            p = new Process();
            p.StartInfo.FileName = SET_IP_COMMAND;
            p.StartInfo.Arguments = string.Format(SET_DNS_TEMPLATE, interfaceName, dns);
            p.Start();
            p.WaitForExit();
            ret = ret && p.ExitCode == 0;
            p.Dispose();
            return ret;
        }

        public bool ResetNetworkAdapter(int lanPort)
        {
            if (lanPort > 0 && lanPort <= LanToMac.Count)
            {
                return ResetNetworkAdapter(LanToMac[lanPort - 1]);
            }
            return false;
        }

        public bool ResetNetworkAdapter(string adapterMac)
        {
            ManagementClass networkAdapters = new ManagementClass("Win32_NetworkAdapter");
            ManagementObjectCollection adapterInstances = networkAdapters.GetInstances();
            foreach (ManagementObject networkAdapter in adapterInstances)
            {
                // A missing PhysicalAdapter value counts as false.
                if ((bool)(networkAdapter["PhysicalAdapter"] ?? false))
                {
                    if (((string)networkAdapter["MACAddress"]).Equals(adapterMac))
                    {
                        // Disable is followed at once by Enable; true means a matching adapter was
                        // found and both calls were made, with their return values not checked.
                        networkAdapter.InvokeMethod("Disable", null);
                        networkAdapter.InvokeMethod("Enable", null);
                        return true;
                    }
                }
            }

            return false;
        }

        public string GetIpAddressFromFirstAdapter()
        {
            ManagementClass networkAdapterConfiguration = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection networkAdapterConfigurations = networkAdapterConfiguration.GetInstances();
            foreach (ManagementObject networkAdapter in networkAdapterConfigurations)
            {
                // The first IP-enabled configuration in WMI's enumeration order is used, whatever
                // port it belongs to.
                if ((bool)networkAdapter["IPEnabled"])
                {
                    return ((string[])networkAdapter["IPAddress"])[0];
                }
            }

            return null;
        }
    }
}
