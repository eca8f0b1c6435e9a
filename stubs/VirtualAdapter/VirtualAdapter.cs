// Stand-in for the virtual TAP network adapter (and its driver) that 004_Shell's VPN bridges: an
// in-memory adapter, built into 004_Shell, whose start gives it to the VPN. Frames the machine
// "sends" through the adapter (Send) go to the VPN's receive handlers; frames the VPN writes to the
// adapter are kept for the machine to take (Take). The machine finds an adapter by its name (Named).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace VirtualAdapter;

internal sealed class InMemoryAdapter : IStreamHost
{
    private static readonly ConcurrentDictionary<string, InMemoryAdapter> adapters = new();
    private readonly string name;
    private readonly int mtu;
    private readonly byte[] bandwidth;
    private readonly BlockingCollection<byte[]> written = new();
    private StateChangedHandler receiveHandlers;
    private EventHandler closedHandlers;
    private bool started;
    private bool disposed;

    /// <param name="name">The adapter's name as the machine lists it.</param>
    /// <param name="mtu">What the driver reports when the adapter is opened.</param>
    /// <param name="bandwidth">The adapter's bandwidth settings handed to the peer (default: its link speed, 100 Mbit/s).</param>
    public InMemoryAdapter(string name, int mtu = 1500, byte[] bandwidth = null)
    {
        this.name = name;
        this.mtu = mtu;
        this.bandwidth = bandwidth ?? BitConverter.GetBytes(100_000_000L);
        adapters[name] = this;
    }

    /// <summary>The adapter of that name (the last one made and not disposed), or null.</summary>
    public static InMemoryAdapter Named(string name) => adapters.TryGetValue(name, out var adapter) ? adapter : null;

    public void AddReceiveHandler(StateChangedHandler handler) => receiveHandlers += handler;

    public void RemoveReceiveHandler(StateChangedHandler handler) => receiveHandlers -= handler;

    public void AddClosedHandler(EventHandler handler) => closedHandlers += handler;

    public void RemoveClosedHandler(EventHandler handler) => closedHandlers -= handler;

    public string GetDisplayName() => name;

    public bool IsReady() => started;

    public byte[] ReadAll() => bandwidth;

    /// <summary>False: the adapter takes the routes the peer asks for.</summary>
    public bool IsAvailable() => false;

    public string ReadLine() => name;

    /// <summary>The MTU, once the adapter is open (not disposed).</summary>
    public bool TryReadInt(out int value)
    {
        value = disposed ? 0 : mtu;
        return !disposed;
    }

    public void Start() => started = true;

    public void Stop() => started = false;

    /// <summary>A frame from the VPN, delivered to the machine.</summary>
    public void Write(byte[] buffer, int offset, int count) => written.Add(buffer.AsSpan(offset, count).ToArray());

    /// <summary>Drops the frames the machine has not taken yet.</summary>
    public void Flush()
    {
        while (written.TryTake(out _))
        {
        }
    }

    public void Dispose()
    {
        disposed = true;
        started = false;
        adapters.TryRemove(new KeyValuePair<string, InMemoryAdapter>(name, this));
        closedHandlers?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The machine sends a frame through the adapter: it reaches the VPN while started.</summary>
    public bool Send(byte[] frame)
    {
        if (!started)
        {
            return false;
        }
        receiveHandlers?.Invoke(this, new ProgressInfo { Buffer = frame, Offset = 0, Length = frame.Length });
        return true;
    }

    /// <summary>The next frame the VPN wrote to the adapter, or null after the timeout.</summary>
    public byte[] Take(TimeSpan timeout) => written.TryTake(out byte[] frame, timeout) ? frame : null;
}
