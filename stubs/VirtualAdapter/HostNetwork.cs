// Stand-in for the part of the VPN's privileged network setup that the helper service (001_Common)
// does not serve: extra adapter addresses, gateway and metrics, and the routes the peer asks for.
// It keeps them in its own tables; setting the adapter's IPv4 still goes to the helper service
// over its Unix socket (UnixSocketGrpcClient). Built into 004_Shell, whose start makes it
// DeviceService's backend. This machine's network is not touched.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace VirtualAdapter;

internal sealed class HostNetwork : UnixSocketGrpcClient
{
    private readonly object syncRoot = new();
    private readonly Dictionary<string, List<(string Address, string Mask)>> addresses = new();
    private readonly HashSet<string> metricsSet = new();

    public HostNetwork(string endpoint, ILogger<UnixSocketGrpcClient> logger) : base(endpoint, logger)
    {
    }

    /// <summary>The routes in force: destination, netmask, gateway and the adapter they go through.</summary>
    public List<(string Destination, string Netmask, string Gateway, string Adapter)> Routes { get; } = new();

    public IReadOnlyList<(string Address, string Mask)> AddressesOf(string adapter)
    {
        lock (syncRoot)
        {
            return addresses.TryGetValue(adapter, out var list) ? list.ToList() : new List<(string, string)>();
        }
    }

    public override bool SetPort(string adapterName, bool dhcp, string address, string mask)
    {
        if (!base.SetPort(adapterName, dhcp, address, mask))
        {
            return false;
        }
        lock (syncRoot)
        {
            addresses[adapterName] = dhcp ? new List<(string, string)>() : new List<(string, string)> { (address, mask) };
        }
        return true;
    }

    /// <summary>True once the adapter holds a static address.</summary>
    public override bool Select(string adapterName)
    {
        lock (syncRoot)
        {
            return addresses.TryGetValue(adapterName, out var list) && list.Count > 0;
        }
    }

    public override bool Apply(string adapterName, List<string> extraAddresses, List<string> masks)
    {
        lock (syncRoot)
        {
            if (!addresses.TryGetValue(adapterName, out var list) || extraAddresses.Count > masks.Count)
            {
                return false;
            }
            for (int i = 0; i < extraAddresses.Count; i++)
            {
                list.Add((extraAddresses[i], masks[i]));
            }
            return true;
        }
    }

    /// <summary>The adapter's gateway information: there is one when the adapter holds an address.</summary>
    public override bool Enable(string adapterName) => Select(adapterName);

    public override bool Disable(string adapterName)
    {
        lock (syncRoot)
        {
            if (!addresses.ContainsKey(adapterName))
            {
                return false;
            }
            metricsSet.Add(adapterName);
            return true;
        }
    }

    public override bool SendToDevices(string adapterName, List<LabeledStrings> routes)
    {
        lock (syncRoot)
        {
            foreach (LabeledStrings route in routes)
            {
                Routes.Add((route.FirstValue, route.SecondValue, route.ThirdValue, adapterName));
            }
            return true;
        }
    }

    /// <summary>Removes the routes; false when one of them is not in force.</summary>
    public override bool SendToDevicesConverted(string adapterName, List<LabeledStrings> routes)
    {
        lock (syncRoot)
        {
            bool all = true;
            foreach (LabeledStrings route in routes)
            {
                all &= Routes.Remove((route.FirstValue, route.SecondValue, route.ThirdValue, adapterName));
            }
            return all;
        }
    }

    public override bool Reset()
    {
        lock (syncRoot)
        {
            Routes.Clear();
            addresses.Clear();
            metricsSet.Clear();
            return true;
        }
    }

    public override bool Stop() => true;
}
