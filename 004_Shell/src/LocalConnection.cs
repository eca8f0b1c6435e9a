/// <summary>
/// A session's LAN link to the device: commands go straight over it instead of through the cloud,
/// and its connector opens the VPN's second link. Without a link (a cloud session) it relays nothing.
/// </summary>
internal sealed class LocalConnection
{
    private readonly ClientInfo _connector;
    private readonly FrameReceiver _channel;

    public LocalConnection(ClientInfo connector, FrameReceiver channel)
    {
        _connector = connector;
        _channel = channel;
    }

    public bool IsLocalConnection => _channel != null;

    public ClientInfo GetConnector() => _connector;

    public FrameReceiver GetChannel() => _channel;

    /// <summary>Sends the command over the LAN link; false when there is none.</summary>
    public bool TryRelayCommand(ChannelEvent message, object payload, SendOptions options = SendOptions.None)
    {
        if (_channel == null)
        {
            return false;
        }

        _channel.Send(new byte[16], new byte[16], message, payload, options);
        return true;
    }
}
