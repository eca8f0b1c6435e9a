// RemoteDeviceSession's cloud link: the link the relay hands over for the session (ConnectionManager).
internal sealed partial class RemoteDeviceSession
{
    internal void SetLink(FrameReceiver link)
    {
        lock (sessionLock)
        {
            p2pSession?.SetLink(link);
        }
    }
}
