using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Shell;

internal static class AdapterScanner
{
    public struct IPv4Entry
    {
        public long Address;
        public long Mask;
        public string AddressText;
    }

    /// <summary>
    /// Return list of network interface, except virtual (VMWare, Virtual, ...), and except network which is down
    /// </summary>
    /// <param name="withVirtual"></param>
    /// <param name="withDown"></param>
    /// <returns></returns>
    public static List<IPv4Entry> GetIPv4Addresses(bool withVirtual, bool withDown)
    {
        var result = new List<IPv4Entry>();

        // loop by all network interface
        foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            var ipProps = netInterface.GetIPProperties();

            // exlude vmware, virtual
            var netFeature = netInterface.Description.ToLower();
            // An adapter counts as virtual when its lower-cased description contains any entry of
            // Endpoints.Candidates.
            if (withVirtual || String.IsNullOrEmpty(Endpoints.Candidates.FirstOrDefault(netFeature.Contains)))
            {
                // not offline
                if (withDown || netInterface.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in ipProps.UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (!netFeature.Contains("loopback"))
                            {
                                // Entries without a mask are skipped, so every result has a usable
                                // Mask.
                                if (ip.IPv4Mask != null)
                                {
                                    // BitConverter reads the network-order bytes in machine byte
                                    // order, so on little-endian hosts the first octet lands in
                                    // the low byte. This differs from IPv4ToUInt32, but Address
                                    // and Mask share the same layout and can be combined with each
                                    // other.
                                    result.Add(new IPv4Entry
                                    {
                                        Address = BitConverter.ToInt32(ip.Address.GetAddressBytes(), 0),
                                        AddressText = ip.Address.ToString(),
                                        Mask = BitConverter.ToInt32(ip.IPv4Mask.GetAddressBytes(), 0),
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        return result;
    }
}
