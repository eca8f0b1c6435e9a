/*
 * Uses a named, auto-reset EventWaitHandle so that the first caller to claim a name keeps it.
 * TryAcquire either creates the handle and starts a long-running listener, or, when the name
 * already exists, signals that handle and returns false. On each signal the listener invokes the
 * host's Close on the window dispatcher, then raises the Activated handlers there. Release cancels
 * the token; the listener then closes the handle and disposes the token source itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

internal sealed class SingleInstanceGuard : ILockHandle, IDisposable
{
    private EventHandler? _activated;
    private readonly IWindowHost _host;
    private CancellationTokenSource? _cancellationTokenSource;
    private EventWaitHandle? _eventHandle;
    private string? _handleName;

    public SingleInstanceGuard(IWindowHost host)
    {
        _host = host;
    }

    public bool TryAcquire(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-1659887338));
        }

        if (_handleName == value)
        {
            // We are already listening for this presence signal
            return true;
        }

        // Another owner already holds this name: setting its event wakes that owner's listener,
        // and this caller must not proceed.
        if (EventWaitHandle.TryOpenExisting(value, out _eventHandle) == true)
        {
            _ = _eventHandle!.Set();
            return false;
        }

        _handleName = value;
        _cancellationTokenSource = new CancellationTokenSource();
        // Auto-reset releases the waiting listener once per Set and then resets, so each later
        // signal triggers another activation.
        _eventHandle = new EventWaitHandle(false, EventResetMode.AutoReset, value);
        _ = Task.Factory.StartNew(ListenForWakeUp, TaskCreationOptions.LongRunning);
        return true;
    }

    public void Release()
    {
        _cancellationTokenSource?.Cancel();
        _handleName = string.Empty;
    }

    public void Dispose()
    {
        Release();
    }

    /// <summary>
    /// Lock-free add: retries the compare-exchange until no other thread has swapped the delegate
    /// between the read and the write.
    /// </summary>
    public void AddActivatedHandler(EventHandler value)
    {
        EventHandler? received = _activated;
        EventHandler? assumed;
        do
        {
            assumed = received;
            EventHandler? combined = (EventHandler?)Delegate.Combine(assumed, value);
            received = Interlocked.CompareExchange(ref _activated, combined, assumed);
        } while (received != assumed);
    }

    public void RemoveActivatedHandler(EventHandler value)
    {
        EventHandler? received = _activated;
        EventHandler? assumed;
        do
        {
            assumed = received;
            EventHandler? removed = (EventHandler?)Delegate.Remove(assumed, value);
            received = Interlocked.CompareExchange(ref _activated, removed, assumed);
        } while (received != assumed);
    }

    private void ListenForWakeUp()
    {
        try
        {
            while (true)
            {
                // The index from WaitAny is ignored; the token is checked afterwards, so
                // cancellation wins even when both handles are signalled.
                _ = WaitHandle.WaitAny(new WaitHandle[] { _eventHandle!, _cancellationTokenSource!.Token.WaitHandle });
                CancellationToken cancel = _cancellationTokenSource!.Token;

                if (cancel.IsCancellationRequested == true)
                {
                    _eventHandle?.Close();
                    _cancellationTokenSource!.Dispose();
                    _cancellationTokenSource = null;
                    return;
                }

                // Invoke blocks until Close has run on the UI thread; the handlers are then queued
                // with BeginInvoke and run asynchronously.
                _host.GetWindow().Dispatcher.Invoke(_host.Close);
                _ = _host.GetWindow().Dispatcher.BeginInvoke(AnnounceUpdate);
            }
        }
#pragma warning disable CA1031
        catch
        {
            // Do nothing - we are terminating the thread
        }
#pragma warning restore CA1031
    }

    private void AnnounceUpdate()
    {
        // Taking a local copy first means a concurrent removal cannot null the field between the
        // check and the call.
        EventHandler? delivery = _activated;
        if (delivery is null)
        {
            return;
        }

        delivery(this, EventArgs.Empty);
    }
}
