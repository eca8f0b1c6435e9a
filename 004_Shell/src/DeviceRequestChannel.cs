using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Requests to the device that wait for its answer (the process list, ending a process): the
/// request goes through the session, the answer comes back through its message router under the
/// same message type.
/// </summary>
internal sealed class DeviceRequestChannel : IItemProvider
{
    private readonly RemoteDeviceSession _session;
    private readonly SemaphoreSlim _oneAtATime = new(1, 1);

    public DeviceRequestChannel(RemoteDeviceSession session)
    {
        _session = session;
    }

    public async Task<IReadOnlyList<ProcessStats>> GetItemsAsync(CancellationToken cancellationToken)
    {
        var answer = await RequestAsync(ChannelEvent.ProcessList, null, cancellationToken);
        return DeviceMessage.Read<List<ProcessStats>>(answer);
    }

    public async Task<bool> GetItemAsync(int id, CancellationToken cancellationToken)
    {
        var answer = await RequestAsync(ChannelEvent.KillProcess, new ProcessKill { ProcessId = id }, cancellationToken);
        return DeviceMessage.Read<ProcessKill>(answer).Killed;
    }

    private async Task<byte[]> RequestAsync(ChannelEvent type, object payload, CancellationToken cancellationToken)
    {
        var router = (MessageBus)_session.MessageRouter;
        await _oneAtATime.WaitAsync(cancellationToken);
        var answer = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        Action<byte[]> onAnswer = data => answer.TrySetResult(data);
        router.Subscribe(type, onAnswer);
        try
        {
            using (cancellationToken.Register(() => answer.TrySetCanceled(cancellationToken)))
            {
                _session.Send(type, payload);
                return await answer.Task;
            }
        }
        finally
        {
            router.Unsubscribe(type, onAnswer);
            _oneAtATime.Release();
        }
    }

    /// <summary>A request to end a process, and the device's answer.</summary>
    internal sealed class ProcessKill
    {
        public int ProcessId;
        public bool Killed;
    }
}
