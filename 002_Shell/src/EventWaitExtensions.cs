/*
 * Turns the next matching frame from a FrameReceiver into a Task. A per-wait state object attaches
 * frame and disconnect handlers, completes the task with the first message the predicate accepts,
 * and then detaches itself. A disconnect faults the task with ConnectionException, and cancelling
 * the token cancels it. The send overloads create the wait before sending.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
///     Extensions that await the first matching item delivered by an event source.
/// </summary>
internal static class EventWaitExtensions
{
    /// <summary>
    /// Same as the full overload, but sends with default SendOptions.
    /// </summary>
    public static Task<DeviceMessage> WaitForEventAsync(this FrameReceiver source, byte[] first, byte[] second, ChannelEvent kind, object state, Func<DeviceMessage, bool> predicate, CancellationToken cancellationToken) => source.WaitForEventAsync(first, second, kind, state, default(SendOptions), predicate, cancellationToken);

    public static Task<DeviceMessage> WaitForEventAsync(this FrameReceiver source, byte[] first, byte[] second, ChannelEvent kind, object state, SendOptions mode, Func<DeviceMessage, bool> predicate, CancellationToken cancellationToken)
    {
        // The wait is created before Send so that its handlers are already attached when a reply
        // arrives. Swapping these lines could lose a reply that comes back immediately.
        Task<DeviceMessage> result = source.CreateEventWaitTask(predicate, cancellationToken);
        source.Send(first, second, kind, state, mode);
        return result;
    }

    public static Task<DeviceMessage> CreateEventWaitTask(this FrameReceiver source, Func<DeviceMessage, bool> predicate, CancellationToken cancellationToken)
    {
        EventWaitState waitState = new EventWaitState();
        waitState.Predicate = predicate;
        waitState.Source = source;
        // A null source fails here, before any token registration or handler attachment.
        if (waitState.Source == null) throw new ArgumentNullException(ResourceLookup.ans(-657399814));
        waitState.Completion = new TaskCompletionSource<DeviceMessage>();

        cancellationToken.Register(waitState.OnCancelled);

        waitState.Source.AddFrameReceivedHandler(new Callback(waitState.OnItemReceived));
        waitState.Source.AddDisconnectedHandler(new EventHandler(waitState.OnSourceFaulted));
        // When this check fails, both handlers are detached again and the task is faulted with ConnectionException
        // instead of waiting forever.
        if (!waitState.Source.IsConnected())
        {
            waitState.Source.RemoveFrameReceivedHandler(new Callback(waitState.OnItemReceived));
            waitState.Source.RemoveDisconnectedHandler(new EventHandler(waitState.OnSourceFaulted));
            waitState.Completion.TrySetException(new ConnectionException());
            return waitState.Completion.Task;
        }
        return waitState.Completion.Task;
    }

    private sealed class EventWaitState
    {
        public Func<DeviceMessage, bool> Predicate;
        public FrameReceiver Source;
        public TaskCompletionSource<DeviceMessage> Completion;

        internal void OnItemReceived(object sender, DataEventArgs item)
        {
            // A message the predicate rejects is ignored and the handlers stay attached, so the
            // wait continues until there is a match, a disconnect or a cancellation.
            if (!Predicate(item.Message)) return;

            // Removal with a new delegate still works because delegate removal matches by target
            // and method, not by delegate instance.
            Source.RemoveFrameReceivedHandler(new Callback(OnItemReceived));
            Source.RemoveDisconnectedHandler(new EventHandler(OnSourceFaulted));

            Completion.TrySetResult(item.Message);
        }

        internal void OnSourceFaulted(object sender, EventArgs e)
        {
            Source.RemoveFrameReceivedHandler(new Callback(OnItemReceived));

            // This is the same exception used when the source is already disconnected at creation,
            // so callers handle one failure type.
            Completion.TrySetException(new ConnectionException());
        }

        internal void OnCancelled()
        {
            Source.RemoveFrameReceivedHandler(new Callback(OnItemReceived));
            Source.RemoveDisconnectedHandler(new EventHandler(OnSourceFaulted));

            // TrySetCanceled has no effect if the task has already finished, so a late
            // cancellation leaves an earlier result or fault in place.
            Completion.TrySetCanceled();
        }
    }
}
