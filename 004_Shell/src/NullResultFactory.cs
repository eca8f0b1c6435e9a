/// <summary>
/// Both resolvers ignore their inputs and return null, so no local or remote channel is ever
/// produced.
/// </summary>
internal sealed class NullResultFactory : IPathResolver
{
    public IDeviceChannel ResolveLocal(RemoteDeviceSession session, ConnectionManager connectionManager, string path)
    {
        return null;
    }

    public IDeviceChannel ResolveRemote(RemoteDeviceSession session, ClientInfo clientInfo, string path)
    {
        return null;
    }
}
