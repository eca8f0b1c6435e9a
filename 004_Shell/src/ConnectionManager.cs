using System.ComponentModel;

/// <summary>
/// The client's link to the relay (cloud) server: messages to a device go through it, addressed
/// by the device's id, while the device has no direct link.
/// </summary>
internal sealed partial class ConnectionManager : INotifyPropertyChanged
{
    private FrameReceiver _relay;

    public event PropertyChangedEventHandler PropertyChanged;

    public uint RemoteDesktopEncoding { get; set; } = RemoteDeviceSession.defaultEncoding;

    /// <summary>This client's public address as the relay sees it.</summary>
    public string PublicIP { get; set; }

    /// <summary>How often (ms) a device link is kept alive, and how long (ms) a device may stay silent.</summary>
    public int PeerToPeerKeepAliveTime { get; set; } = 5000;

    public int PeerResponseTimeout { get; set; } = 30000;

    public bool IsConnected => _relay?.IsConnected() == true;

    public void SetRelay(FrameReceiver relay)
    {
        _relay = relay;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
    }

    public bool SendMessage(byte[] deviceId, ChannelEvent message, object payload, SendOptions options)
    {
        return _relay != null && _relay.Send(new byte[16], deviceId, message, payload, options);
    }

    /// <summary>Asks the device, through the relay, to take this client's session.</summary>
    public bool SendLoginRequest(byte[] deviceId, string anonymousId, string anonymousPassword, bool useCompression)
    {
        return SendMessage(deviceId, ChannelEvent.ConnectionCommand, new LoginRequest
        {
            AnonymousId = anonymousId,
            AnonymousPassword = anonymousPassword,
            UseCompression = useCompression,
        }, SendOptions.None);
    }

    internal sealed class LoginRequest
    {
        public string AnonymousId;
        public string AnonymousPassword;
        public bool UseCompression;
    }
}
