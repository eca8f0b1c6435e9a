using System;

/// <summary>FramedStream as the VPN's packet connection (IConnection).</summary>
internal sealed partial class FramedStream
{
    private DataHandler dataHandlers;
    private ConnectionOptions options;

    /// <summary>A virtual stream hands its bytes on as they come, one packet per read.</summary>
    protected override void OnBytesReceived(byte[] buffer, int offset, int count)
    {
        EnqueuePacket(buffer.AsSpan(offset, count).ToArray());
    }

    // Packets go to the receive handlers (AddReceiveHandler); these are for raw-byte readers.
    public void AddDataHandler(DataHandler handler) => dataHandlers += handler;

    public void RemoveDataHandler(DataHandler handler) => dataHandlers -= handler;

    public ConnectionOptions GetSession() => options;

    public void SetSession(ConnectionOptions value) => options = value;

    /// <summary>Every send is flushed already.</summary>
    public bool TryFlush() => IsConnected();
}
