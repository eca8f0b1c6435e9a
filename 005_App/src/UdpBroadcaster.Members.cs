using System.Net;

public sealed partial class UdpBroadcaster
{
    /// <summary>
    /// Sends to the settings "DiscoveryAddress" and "DiscoveryPort" where they are set; by default
    /// to the broadcast address on the given port.
    /// </summary>
    public UdpBroadcaster(int port, ISettingsStore settings) : this(settings.GetSetting("DiscoveryPort", port))
    {
        if (IPAddress.TryParse(settings.GetSetting<string>("DiscoveryAddress", null), out IPAddress? address))
        {
            broadcastEndPoint = new IPEndPoint(address, broadcastEndPoint.Port);
        }
    }
}
