using Shell;

internal sealed partial class DeviceConnectionViewModel
{
    /// <summary>
    /// The LAN session of a connected run, CreateSession's part that needs no window: the LAN link
    /// goes to the options, the session is made for its window (it opens itself there), and
    /// compression is on for a device without remote desktop (with the VPN capability, the
    /// condition for starting the VPN). A device that allows remote desktop gives an interactive
    /// session, connected at once; RunConnectionFlowAsync connects a VPN-only one after its checks.
    /// </summary>
    internal static RemoteDeviceSession OpenLanSession(DeviceConnector.ConnectionOutcome.ConnectedSession connected, DeviceConnector connector, Tools.DeviceInfo info, IDocumentHost host, ClientOptions2 options)
    {
        options.SetLocalConnection(new LocalConnection(connector, connected.GetProfile().GetChannel()));
        var session = new RemoteDeviceSession(info, connected.ChatParticipants, connected.GetProfile().GetChannel(), host, connector, options);
        session.useCompression = !info.CanRemoteDesktop;
        if (info.CanRemoteDesktop)
        {
            session.DeviceConnectionStatus = ConnectionStatus.Connected;
        }

        return session;
    }
}
