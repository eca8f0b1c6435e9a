using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
///     Extensions that await the first matching item delivered by an event source.
/// </summary>
internal static class EventWaitExtensions
{
    public static Task<qu> WaitForEventAsync(this aaq source, byte[] first, byte[] second, dje_zXTNLJJCEU5RGEV8BVHJDJN6QBN6WPJDVT2_ejd kind, object state, Func<qu, bool> predicate, CancellationToken cancellationToken) => source.WaitForEventAsync(first, second, kind, state, default(tm), predicate, cancellationToken);

    public static Task<qu> WaitForEventAsync(this aaq source, byte[] first, byte[] second, dje_zXTNLJJCEU5RGEV8BVHJDJN6QBN6WPJDVT2_ejd kind, object state, tm mode, Func<qu, bool> predicate, CancellationToken cancellationToken)
    {
        // The wait task is created and its handlers attached before the request is sent, so an
        // item delivered straight away is not missed.
        Task<qu> result = source.CreateEventWaitTask(predicate, cancellationToken);
        source.__n6f48fb7ac149f29fa987f9f5(first, second, kind, state, mode);
        return result;
    }

    public static Task<qu> CreateEventWaitTask(this aaq source, Func<qu, bool> predicate, CancellationToken cancellationToken)
    {
        EventWaitState waitState = new EventWaitState();
        waitState.Predicate = predicate;
        waitState.Source = source;
        if (waitState.Source == null) throw new ArgumentNullException(ResourceLookup.ans(-657399814));
        waitState.Completion = new TaskCompletionSource<qu>();

        // The registration is not disposed, so cancelling after completion still detaches the
        // handlers; TrySetCanceled then has no effect.
        cancellationToken.Register(waitState.OnCancelled);

        waitState.Source.__n656a7e621d936c1eade83dc5(new ng(waitState.OnItemReceived));
        waitState.Source.__nbb3b0b8b1b5e04bfd244706e(new EventHandler(waitState.OnSourceFaulted));
        // When this check fails, both handlers are detached again and the task is faulted with zh
        // instead of waiting forever.
        if (!waitState.Source.__n46281c5b84b8c4cbbe901305())
        {
            waitState.Source.__n6745bf8e0a98921be349ae97(new ng(waitState.OnItemReceived));
            waitState.Source.__n651984ca3e6eac8b1c2417ac(new EventHandler(waitState.OnSourceFaulted));
            waitState.Completion.TrySetException(new zh());
            return waitState.Completion.Task;
        }
        return waitState.Completion.Task;
    }

    private sealed class EventWaitState
    {
        public Func<qu, bool> Predicate;
        public aaq Source;
        public TaskCompletionSource<qu> Completion;

        internal void OnItemReceived(object sender, ct item)
        {
            // Items that fail the predicate are ignored and the wait continues; the predicate runs
            // on the thread that raises the event.
            if (!Predicate(item.avb)) return;

            Source.__n6745bf8e0a98921be349ae97(new ng(OnItemReceived));
            Source.__n651984ca3e6eac8b1c2417ac(new EventHandler(OnSourceFaulted));

            // TrySetResult is used because cancellation or a fault may already have completed the
            // task.
            Completion.TrySetResult(item.avb);
        }

        internal void OnSourceFaulted(object sender, EventArgs e)
        {
            // Only the item handler is detached here; the fault handler stays attached to the
            // source.
            Source.__n6745bf8e0a98921be349ae97(new ng(OnItemReceived));

            Completion.TrySetException(new zh());
        }

        internal void OnCancelled()
        {
            Source.__n6745bf8e0a98921be349ae97(new ng(OnItemReceived));
            Source.__n651984ca3e6eac8b1c2417ac(new EventHandler(OnSourceFaulted));

            Completion.TrySetCanceled();
        }
    }
}
