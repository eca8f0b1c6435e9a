internal sealed partial class ClientOptions2
{
    /// <summary>The session's link: a LAN link to the device, or none for a cloud session.</summary>
    public LocalConnection GetConnectionInfo() => _localConnection;
}
