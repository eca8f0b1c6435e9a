using System;
using System.Net;
using System.Threading.Tasks;

/// <summary>
/// The VPN's device channel on a LAN session: the packet link is a second link to the device
/// (ClientInfo.ConnectAsync, the session key and password again) carrying one uint16-framed
/// packet per message (FramedStream); commands go over the session.
/// </summary>
internal sealed class DirectVpnChannel : IDeviceChannel
{
    private readonly RemoteDeviceSession session;
    private readonly Func<ClientInfo> connector;
    private readonly int port;
    private event EventHandler<ConnectionEventArgs> connectionEstablished;
    private event EventHandler<ItemEventArgs> errorRaised;
    private volatile bool connected;

    public DirectVpnChannel(RemoteDeviceSession session, Func<ClientInfo> connector, int port)
    {
        this.session = session;
        this.connector = connector;
        this.port = port;
    }

    /// <summary>No relay stands between the two ends.</summary>
    public byte[] ReadData() => Array.Empty<byte>();

    public bool IsConnected() => connected;

    public bool IsBusy() => false;

    /// <summary>A direct link is never bridged into this machine's own network.</summary>
    public bool IsEnabled() => false;

    public string GetStatus() => connected ? "direct" : string.Empty;

    public void AddConnectionHandler(EventHandler<ConnectionEventArgs> handler) => connectionEstablished += handler;

    public void RemoveConnectionHandler(EventHandler<ConnectionEventArgs> handler) => connectionEstablished -= handler;

    public void AddErrorHandler(EventHandler<ItemEventArgs> handler) => errorRaised += handler;

    public void RemoveErrorHandler(EventHandler<ItemEventArgs> handler) => errorRaised -= handler;

    public void Open()
    {
        connected = false;
        Task.Run(async () =>
        {
            ConnectOutcome outcome;
            try
            {
                ClientInfo client = connector() ?? throw new InvalidOperationException("no LAN link");
                outcome = await client.ConnectAsync(port);
            }
            catch (Exception exception)
            {
                errorRaised?.Invoke(this, new ItemEventArgs(nameof(ConnectOutcome.ConnectFailure), exception.Message));
                return;
            }
            if (outcome is not ConnectOutcome.ConnectSuccess success)
            {
                errorRaised?.Invoke(this, new ItemEventArgs(nameof(ConnectOutcome.ConnectFailure), session.DeviceName));
                return;
            }
            var link = new FramedStream(success.GetClient(), new IPEndPoint(IPAddress.None, port));
            link.Start();
            connected = true;
            connectionEstablished?.Invoke(this, new ConnectionEventArgs(TransportKind2.Direct, link, port, link.GetRemoteEndPoint()));
        });
    }

    /// <summary>The packet link now belongs to the VPN; nothing else is held.</summary>
    public void Close()
    {
    }

    public void Reset()
    {
    }

    public void SendCommand(ChannelEvent channelEvent, object argument) => session.Send(channelEvent, argument);

    /// <summary>Unless the peer is known to be gone, it is told that the VPN link ends.</summary>
    public void SetMode(bool peerGone, int id)
    {
        connected = false;
        if (!peerGone)
        {
            SendCommand(ChannelEvent.ConnectionCommand, new Frame4 { Id = id, Kind = ConnectionKind.VirtualAdapter, Owner = CommandKind.Disconnect });
        }
    }
}
