/// <summary>A proxy: its kind, address, port and credentials.</summary>
internal sealed class ConnectionSettings
{
    private readonly string userName;
    private readonly string token;

    public ConnectionSettings(ProxyType type, string address, int port, string userName, string token)
    {
        Type = type;
        Address = address;
        Port = port;
        this.userName = userName;
        this.token = token;
    }

    public ProxyType Type { get; }

    public string Address { get; }

    public int Port { get; }

    public string GetUserName() => userName;

    public string GetToken() => token;
}
