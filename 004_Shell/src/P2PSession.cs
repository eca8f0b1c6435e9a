using System;

/// <summary>
/// The direct (peer-to-peer) link of a cloud session, once the relay has set one up; while it is
/// up the session's messages go over it instead of through the relay.
/// </summary>
internal sealed class P2PSession : IDisposable
{
    private readonly RemoteDeviceSession _session;
    private readonly ConnectionManager _manager;
    private FrameReceiver _link;

    public P2PSession(RemoteDeviceSession session, ConnectionManager manager)
    {
        _session = session;
        _manager = manager;
    }

    public void SetLink(FrameReceiver link) => _link = link;

    /// <summary>
    /// Called when the session connects: a direct link is used once the relay hands one over
    /// (SetLink), and the session is peer-to-peer connected while that link is up.
    /// </summary>
    public void Connect()
    {
        if (_link != null && !_link.IsConnected())
        {
            _link = null;
        }

        _session.IsP2PConnected = IsActive();
    }

    public bool IsActive() => _link?.IsConnected() == true;

    public bool TrySendMessage(ChannelEvent message, object payload, SendOptions options)
    {
        return _link != null && _link.Send(new byte[16], _session.DeviceID, message, payload, options);
    }

    public void Dispose()
    {
        _link?.Disconnect();
        _link = null;
    }
}
