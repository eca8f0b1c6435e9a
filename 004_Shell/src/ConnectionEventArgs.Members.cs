using System.Net;

/// <summary>A device channel's data connection is up: its transport, the connection, its id (port) and peer.</summary>
internal sealed partial class ConnectionEventArgs
{
    private readonly TransportKind2 transport;
    private readonly IConnection connection;
    private readonly int port;
    private readonly IPEndPoint remoteEndPoint;

    public ConnectionEventArgs(TransportKind2 transport, IConnection connection, int port, IPEndPoint remoteEndPoint)
    {
        this.transport = transport;
        this.connection = connection;
        this.port = port;
        this.remoteEndPoint = remoteEndPoint;
    }

    public TransportKind2 Session() => transport;

    public IConnection Request() => connection;

    public int Port() => port;

    public IPEndPoint RemoteEndPoint() => remoteEndPoint;
}
