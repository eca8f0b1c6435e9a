using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace App.Shell;

/// <summary>
/// What the single-instance check needs from the application: its window, and the step that
/// raises it when a second start is refused.
/// </summary>
internal interface IAppHost
{
    void ExitApp();

    Window __n3feff23fa4cfb654febbe9c0();
}

/// <summary>
/// Single-instance check: the first start owns a named event and waits on it; a later start
/// signals that event, which raises the first one's window, and is refused.
/// </summary>
internal sealed class StartupChecker : IDisposable
{
    private readonly IAppHost _host;
    private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
    private EventWaitHandle? _event;

    public StartupChecker(IAppHost host)
    {
        _host = host;
    }

    public bool __nb5cbdeb356cce6c8238b89f4(string name)
    {
        if (EventWaitHandle.TryOpenExisting(name, out EventWaitHandle? existing))
        {
            existing.Set();
            existing.Dispose();
            return false;
        }

        _event = new EventWaitHandle(false, EventResetMode.AutoReset, name);
        Task.Factory.StartNew(ListenForLaterStarts, TaskCreationOptions.LongRunning);
        return true;
    }

    private void ListenForLaterStarts()
    {
        // Index 0 is the event: each later start wakes this loop once; cancelling ends it.
        while (WaitHandle.WaitAny(new[] { _event!, _cancellation.Token.WaitHandle }) == 0)
        {
            // The window does not exist yet while startup is still running.
            _host.__n3feff23fa4cfb654febbe9c0()?.Dispatcher.BeginInvoke(new Action(_host.ExitApp));
        }

        _event!.Dispose();
    }

    public void Dispose()
    {
        _cancellation.Cancel();
    }
}
