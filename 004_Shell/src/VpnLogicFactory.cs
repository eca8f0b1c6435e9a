/// <summary>
/// Makes a session's VPN initiator: a VpnClient over the given adapter (the TAP adapter), a
/// direct channel to the device over the session's LAN link, and the per-device address store.
/// </summary>
internal sealed class VpnLogicFactory : ClientOptions2.IPlatformLogicFactory
{
    /// <summary>The device's VPN service, asked for on the second link.</summary>
    public const int DefaultVpnPort = 5937;

    private readonly IStreamHost adapter;
    private readonly ICryptoService addressStore;

    public VpnLogicFactory(IStreamHost adapter, ICryptoService addressStore = null)
    {
        this.adapter = adapter;
        this.addressStore = addressStore ?? new TapAddressStore();
    }

    public int VpnPort { get; set; } = DefaultVpnPort;

    public Item3 CreateVpnInitiatorLogic(RemoteDeviceSession session, IDocumentHost host, object remoteAccessSettings, object vpnSettings, object applicationSettings)
    {
        IDeviceChannel channel = vpnSettings as IDeviceChannel
            ?? new DirectVpnChannel(session, () => session.PlatformContext.GetCommandHandler().GetConnector(), VpnPort);
        return new VpnClient(session, host, remoteAccessSettings as IStreamHost ?? adapter, channel, applicationSettings as ICryptoService ?? addressStore);
    }
}
