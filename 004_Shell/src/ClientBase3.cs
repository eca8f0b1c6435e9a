using System.Collections.Generic;

/// <summary>
/// The backend DeviceService forwards the VPN's privileged network setup to (the helper service
/// on this machine): adapter address, gateway, metrics, extra addresses and routes.
/// </summary>
internal abstract class ClientBase3
{
    /// <summary>True when the backend is there and answers.</summary>
    public abstract bool Initialize();

    /// <summary>Waits until the adapter holds its address.</summary>
    public abstract bool Select(string adapterName);

    /// <summary>Adds further addresses (with their masks) to the adapter.</summary>
    public abstract bool Apply(string adapterName, List<string> addresses, List<string> masks);

    /// <summary>Sets the adapter's IPv4: DHCP, or the static address and mask.</summary>
    public abstract bool SetPort(string adapterName, bool dhcp, string address, string mask);

    /// <summary>Reads the adapter's default gateway information.</summary>
    public abstract bool Enable(string adapterName);

    /// <summary>Sets the adapter's interface metrics.</summary>
    public abstract bool Disable(string adapterName);

    /// <summary>Adds routes (destination, netmask, gateway) through the adapter.</summary>
    public abstract bool SendToDevices(string adapterName, List<LabeledStrings> routes);

    /// <summary>Removes those routes again.</summary>
    public abstract bool SendToDevicesConverted(string adapterName, List<LabeledStrings> routes);

    public abstract bool Reset();

    public abstract bool Stop();
}
