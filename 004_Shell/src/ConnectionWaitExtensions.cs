using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Extensions that wait for a reply frame from a FrameReceiver matching a caller-supplied
/// predicate.
/// </summary>
internal static class ConnectionWaitExtensions
{
    public static Task<DeviceMessage> WaitForStatusAsync(this FrameReceiver e, byte[] t, byte[] x, ChannelEvent @as, object by, Func<DeviceMessage, bool> @do, CancellationToken @if)
    {
        return WaitForStatusAsync(e, t, x, @as, by, SendOptions.None, @do, @if);
    }

    /// <summary>
    /// The wait is registered before the frame is sent, so a reply that arrives immediately after
    /// Send is not missed.
    /// </summary>
    public static Task<DeviceMessage> WaitForStatusAsync(this FrameReceiver e, byte[] t, byte[] x, ChannelEvent @as, object by, SendOptions @do, Func<DeviceMessage, bool> @if, CancellationToken @in)
    {
        var @is = e.WaitForConditionAsync(@if, @in);
        e.Send(t, x, @as, by, @do);
        return @is;
    }

    public static Task<DeviceMessage> WaitForConditionAsync(this FrameReceiver e, Func<DeviceMessage, bool> t, CancellationToken x)
    {
        if (e == null)
            throw new ArgumentNullException(StringDecoder.GetString(1375942787));

        var @as = new TaskCompletionSource<DeviceMessage>();

        // Cancellation detaches both handlers before cancelling the task, so a cancelled wait
        // keeps no subscription on the receiver.
        x.Register(() => {
            e.FrameReceived -= OnStatusChanged;
            e.RemoveDisconnectedHandler(OnStatusError);
            @as.TrySetCanceled();
        });

        e.FrameReceived += OnStatusChanged;
        e.AddDisconnectedHandler(OnStatusError);

        // Checked after subscribing, so a disconnect between the check and the subscription cannot
        // leave the task pending forever.
        if (!e.IsConnected()) {
            e.FrameReceived -= OnStatusChanged;
            e.RemoveDisconnectedHandler(OnStatusError);
            @as.TrySetException(new ConnectionException());
            return @as.Task;
        }

        return @as.Task;


        void OnStatusChanged(object? by, DataEventArgs @do) {
            if (t(@do.Message)) {
                e.FrameReceived -= OnStatusChanged;
                e.RemoveDisconnectedHandler(OnStatusError);
                @as.TrySetResult(@do.Message);
            }
        }

        // Only the frame handler is detached here; the task fails with ConnectionException.
        void OnStatusError(object? by, EventArgs @do) {
            e.FrameReceived -= OnStatusChanged;
            @as.TrySetException(new ConnectionException());
        }
    }
}
