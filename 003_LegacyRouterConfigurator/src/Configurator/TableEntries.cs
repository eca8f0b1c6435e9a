using System;
using System.Collections.Generic;
using System.Linq;

namespace Configurator
{
    /// <summary>One static route: the interface it leaves by, a destination address and its netmask.</summary>
    internal sealed class RoutingTableEntry
    {
        public enum RoutingInterface { LAN = 0, WAN = 1, WIFI = 2 }

        public static readonly Dictionary<RoutingInterface, string> InterfaceOptions = new Dictionary<RoutingInterface, string>
        {
            { RoutingInterface.LAN, StringLookup.Get(452214476) }, { RoutingInterface.WAN, StringLookup.Get(452214490) }, { RoutingInterface.WIFI, "WiFi" },
        };

        public static readonly Dictionary<RoutingInterface, string> NetworkInterfaceIndexToString = new Dictionary<RoutingInterface, string>
        {
            { RoutingInterface.LAN, StringLookup.Get(452214476) }, { RoutingInterface.WAN, StringLookup.Get(452214490) }, { RoutingInterface.WIFI, "WIFI" },
        };

        /// <summary>The router's names read back; the configuration upper-cases them before the lookup.</summary>
        public static readonly Dictionary<string, RoutingInterface> NetworkInterfaceStringToIndex = NetworkInterfaceIndexToString.ToDictionary(p => p.Value, p => p.Key, StringComparer.OrdinalIgnoreCase);

        public RoutingTableEntry()
        {
            IpAddress = string.Empty;
            SubnetMask = string.Empty;
        }

        public RoutingTableEntry(RoutingTableEntry other)
        {
            NetworkInterface = other.NetworkInterface;
            IpAddress = other.IpAddress;
            SubnetMask = other.SubnetMask;
        }

        public RoutingInterface NetworkInterface { get; set; }
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }

        public bool IpIsValid() => ParseIPv4(IpAddress) != null;

        /// <summary>A dotted IPv4 mask whose one-bits are contiguous from the left.</summary>
        public bool IsNetmaskValid()
        {
            byte[] bytes = ParseIPv4(SubnetMask);
            if (bytes == null) return false;
            uint mask = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
            return (~mask & (~mask + 1)) == 0;
        }

        public bool HasValidIPAddress() => IpIsValid() && IsNetmaskValid();

        /// <summary>Four dot-separated decimal numbers 0..255, else null.</summary>
        internal static byte[] ParseIPv4(string text)
        {
            string[] parts = (text ?? string.Empty).Split('.');
            if (parts.Length != 4) return null;
            var bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (parts[i].Length == 0 || parts[i].Length > 3 || !parts[i].All(char.IsAsciiDigit) || int.Parse(parts[i]) > 255) return null;
                bytes[i] = (byte)int.Parse(parts[i]);
            }
            return bytes;
        }
    }

    /// <summary>One port-forwarding (DNAT) rule.</summary>
    internal sealed class DnatTableEntry
    {
        public enum NetworkInterface { LAN = 0, WAN = 1, WIFI = 2, MODEM = 3 }
        public enum ProtocolType { TCP = 0, UDP = 1 }

        /// <summary>The router's names; the configuration upper-cases them before the lookup.</summary>
        public static readonly Dictionary<string, NetworkInterface> ConvertNetworkInterfaceString = new Dictionary<string, NetworkInterface>(StringComparer.OrdinalIgnoreCase)
        {
            { StringLookup.Get(452214476), NetworkInterface.LAN }, { StringLookup.Get(452214490), NetworkInterface.WAN }, { "WIFI", NetworkInterface.WIFI }, { "MODEM", NetworkInterface.MODEM },
        };

        public static readonly Dictionary<string, ProtocolType> ProtocolStringToIndex = new Dictionary<string, ProtocolType>
        {
            { "TCP", ProtocolType.TCP }, { "UDP", ProtocolType.UDP },
        };

        public static readonly Dictionary<ProtocolType, string> ProtocolIndexToString = ProtocolStringToIndex.ToDictionary(p => p.Value, p => p.Key);

        /// <summary>The interface name as the table keys it (without surrounding blanks).</summary>
        public static string NormalizeInterfaceName(string name) => name.Trim();

        public static string InterfaceToString(NetworkInterface adapter) => ConvertNetworkInterfaceString.First(p => p.Value == adapter).Key;

        public string Name { get; set; }
        public NetworkInterface ExternalAdapter { get; set; }
        public string ExternalPort { get; set; }
        public NetworkInterface InternalAdapter { get; set; }
        public string InternalIp { get; set; }
        public string InternalPort { get; set; }
        public ProtocolType Protocol { get; set; }
        public bool TranslateSource { get; set; }
        public bool Enable { get; set; }
    }
}
