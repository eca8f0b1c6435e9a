using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Extensions that wait for a reply frame from a FrameReceiver matching a caller-supplied
/// predicate.
/// </summary>
internal static class ConnectionWaitExtensions
{
    public static Task<DeviceMessage> WaitForStatusAsync(this FrameReceiver receiver, byte[] linkId, byte[] machineId, ChannelEvent messageType, object data, Func<DeviceMessage, bool> condition, CancellationToken cancellationToken)
    {
        return WaitForStatusAsync(receiver, linkId, machineId, messageType, data, SendOptions.None, condition, cancellationToken);
    }

    /// <summary>
    /// The wait is registered before the frame is sent, so a reply that arrives immediately after
    /// Send is not missed.
    /// </summary>
    public static Task<DeviceMessage> WaitForStatusAsync(this FrameReceiver receiver, byte[] linkId, byte[] machineId, ChannelEvent messageType, object data, SendOptions options, Func<DeviceMessage, bool> condition, CancellationToken cancellationToken)
    {
        var wait = receiver.WaitForConditionAsync(condition, cancellationToken);
        receiver.Send(linkId, machineId, messageType, data, options);
        return wait;
    }

    public static Task<DeviceMessage> WaitForConditionAsync(this FrameReceiver receiver, Func<DeviceMessage, bool> condition, CancellationToken cancellationToken)
    {
        if (receiver == null)
            throw new ArgumentNullException(StringDecoder.GetString(1375942787));

        var completion = new TaskCompletionSource<DeviceMessage>();

        // Cancellation detaches both handlers before cancelling the task, so a cancelled wait
        // keeps no subscription on the receiver.
        cancellationToken.Register(() => {
            receiver.FrameReceived -= OnStatusChanged;
            receiver.RemoveDisconnectedHandler(OnStatusError);
            completion.TrySetCanceled();
        });

        receiver.FrameReceived += OnStatusChanged;
        receiver.AddDisconnectedHandler(OnStatusError);

        // Checked after subscribing, so a disconnect between the check and the subscription cannot
        // leave the task pending forever.
        if (!receiver.IsConnected()) {
            receiver.FrameReceived -= OnStatusChanged;
            receiver.RemoveDisconnectedHandler(OnStatusError);
            completion.TrySetException(new ConnectionException());
            return completion.Task;
        }

        return completion.Task;


        void OnStatusChanged(object? sender, DataEventArgs args) {
            if (condition(args.Message)) {
                receiver.FrameReceived -= OnStatusChanged;
                receiver.RemoveDisconnectedHandler(OnStatusError);
                completion.TrySetResult(args.Message);
            }
        }

        // Only the frame handler is detached here; the task fails with ConnectionException.
        void OnStatusError(object? sender, EventArgs args) {
            receiver.FrameReceived -= OnStatusChanged;
            completion.TrySetException(new ConnectionException());
        }
    }
}
