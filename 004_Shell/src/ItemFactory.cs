/// <summary>
/// Ignores every argument and returns a new VpnConnection on each call.
/// </summary>
internal sealed class ItemFactory : ISessionFactory
{
    public Item3 CreateItem(RemoteDeviceSession session, IDocumentHost documentHost, IStreamHost streamHost, IDeviceChannel channel, ICryptoService cryptoService)
    {
        return new VpnConnection();
    }
}
