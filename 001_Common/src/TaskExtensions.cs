/*
 * Turns a send-and-wait-for-reply exchange on a PacketReceiver into a Task. CreateWaitTask
 * subscribes to the device's events before WaitUntilAsync sends, so a reply that arrives at once
 * is not missed. The task completes with the first packet the filter accepts, faults on failure or
 * a missing device, or is cancelled by the token.
 */
using System;
using System.Threading.Tasks;

static class TaskExtensions
{
    public static Task<Packet> WaitUntilAsync(this PacketReceiver device, byte[] payload, byte[] target, MessageTypes mode, object state, Func<Packet, bool> filter, System.Threading.CancellationToken cancel)
    {
        return WaitUntilAsync(device, payload, target, mode, state, default(WaitOptions), filter, cancel);
    }

    public static Task<Packet> WaitUntilAsync(this PacketReceiver device, byte[] payload, byte[] target, MessageTypes mode, object state, WaitOptions context, Func<Packet, bool> filter, System.Threading.CancellationToken cancel)
    {
        var task = CreateWaitTask(device, filter, cancel);
        device.Send(payload, target, mode, state, context);
        return task;
    }

    public static Task<Packet> CreateWaitTask(this PacketReceiver device, Func<Packet, bool> filter, System.Threading.CancellationToken cancel)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        var taskSource = new TaskCompletionSource<Packet>();

        // Cancellation removes both handlers; the Try methods let whichever outcome comes first
        // win and make later ones no-ops.
        cancel.Register(() =>
        {
            device.PacketReceived -= OnValueChanged;
            device.Failed -= OnFailed;
            taskSource.TrySetCanceled();
        });

        device.PacketReceived += OnValueChanged;
        device.Failed += OnFailed;

        // A device that does not exist cannot answer, so the task is faulted at once after undoing
        // the subscriptions.
        if (!device.DeviceExist)
        {
            device.PacketReceived -= OnValueChanged;
            device.Failed -= OnFailed;
            taskSource.TrySetException(new OperationFailedException());
            return taskSource.Task;
        }

        return taskSource.Task;

        void OnValueChanged(object sender, PacketEventArgs e)
        {
            // Packets the filter rejects are ignored and the handlers stay attached for the next
            // one.
            if (!filter(e.Packet))
                return;

            device.PacketReceived -= OnValueChanged;
            device.Failed -= OnFailed;
            taskSource.TrySetResult(e.Packet);
        }

        void OnFailed(object sender, EventArgs e)
        {
            device.PacketReceived -= OnValueChanged;
            taskSource.TrySetException(new OperationFailedException());
        }
    }
}
