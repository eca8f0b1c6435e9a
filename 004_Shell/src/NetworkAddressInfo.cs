using System.Collections.Generic;

/// <summary>
/// Collection of network information about the computer the application runs on.
/// </summary>
internal sealed class NetworkAddressInfo
{
    /// <summary>
    /// Holds the value of <see cref="PrivateBridgeIPWithMask"/>.
    /// </summary>
    private IEnumerable<string> privateBridgeIPWithMask;
    /// <summary>
    /// Holds the value of <see cref="PrivateIPWithMask"/>.
    /// </summary>
    private IEnumerable<string> privateIPWithMask;
    /// <summary>
    /// Holds the value of <see cref="PrivateWANIPWithMask"/>.
    /// </summary>
    private IEnumerable<string> privateWANIPWithMask;
    /// <summary>
    /// Holds the value of <see cref="PublicIP"/>.
    /// </summary>
    private string publicIP;
    /// <summary>
    /// Holds the value of <see cref="MACAddress"/>.
    /// </summary>
    private string macAddress;

    /// <summary>
    /// IP addresses with masks of the bridging adapters of the host computer.
    /// </summary>
    public IEnumerable<string> PrivateBridgeIPWithMask
    {
        // Each entry holds an address together with its mask; no format is enforced here.
        get { return this.privateBridgeIPWithMask; }
        set { this.privateBridgeIPWithMask = value; }
    }
    /// <summary>
    /// IP addresses with masks of the <c>non</c>-bridging adapters of the host computer.
    /// </summary>
    public IEnumerable<string> PrivateIPWithMask
    {
        // Holds the addresses of non-bridging adapters, kept separate from
        // PrivateBridgeIPWithMask.
        get { return this.privateIPWithMask; }
        set { this.privateIPWithMask = value; }
    }

    /// <summary>
    /// IP addresses with masks of the WAN adapters of the host computer.
    /// </summary>
    public IEnumerable<string> PrivateWANIPWithMask
    {
        // The stored enumerable is returned as is and may be null if it was never set.
        get { return this.privateWANIPWithMask; }
        set { this.privateWANIPWithMask = value; }
    }

    /// <summary>
    /// Public IP address of this computer.
    /// </summary>
    public string PublicIP
    {
        // Stored as given, without parsing; null means not set.
        get { return this.publicIP; }
        set { this.publicIP = value; }
    }

    /// <summary>
    /// MAC address of this computer.
    /// </summary>
    public string MACAddress
    {
        // Stored as plain text; no format is checked or normalised.
        get { return this.macAddress; }
        set { this.macAddress = value; }
    }
}
