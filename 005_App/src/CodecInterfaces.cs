/*
 * Contracts for the transport layer: a codec between records and byte packets, resettable value
 * sources, a UDP channel, a framed byte stream, a start/stop settings store with typed reads and
 * string writes, and a disposable lock handle.
 */
using System;
using System.Net;

internal interface IPacketCodec {
    /// <summary>
    /// Returning a list of byte arrays lets one record be split across several packets.
    /// </summary>
    System.Collections.Generic.IReadOnlyList<byte[]>
        Encode(BinaryRecord p0, CacheKey.TaggedKey p1);

    BinaryRecord Decode(byte[] p0);

    CacheKey.MarkedKey BuildFrame(BinaryRecord p0, byte[] p1);
}

internal interface IValueSource {
    bool IsValid();
    object Value();
    void Reset();
}

public interface IUdpChannel : IDisposable {
    /// <summary>
    /// Matches the shapes of UdpClient.SendAsync(byte[], int, IPEndPoint) and
    /// ReceiveAsync(CancellationToken), so a thin UdpClient wrapper can implement this channel.
    /// </summary>
    System.Threading.Tasks.Task<int> SendAsync(byte[] p0, int p1,
        IPEndPoint p2);

    System.Threading.Tasks.ValueTask<System.Net.Sockets.UdpReceiveResult>
        ReceiveAsync(System.Threading.CancellationToken p0);
}

internal interface IValueProvider {
    IValueSource GetSource();
}

public interface IFrameStream : IDisposable {
    /// <summary>
    /// Frames arrive as an async stream, so readers can process each one as it comes and stop
    /// through the token.
    /// </summary>
    System.Collections.Generic.IAsyncEnumerable<byte[]>
        ReadFramesAsync(int p0, System.Threading.CancellationToken p1);

    System.Threading.Tasks.Task WriteAsync(byte[] p0, int p1);
}

public interface ISettingsStore {
    void Start();
    void Stop();

    T GetSetting<T>(string p0, T p1);

    void SetSetting(string p0, string p1);

    string GetName();
}

internal interface ILockHandle : System.IDisposable {
    bool TryAcquire(string p0);
    void Release();
}
