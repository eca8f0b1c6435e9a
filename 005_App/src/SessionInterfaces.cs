/*
 * Session contracts: a four-slot inline buffer, a disposable device session that sends and streams
 * tagged messages, a read-only result holder and an initialization hook.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// InlineArray(4) expands the single field into four contiguous T0 slots stored inside the struct,
/// indexable without a heap array.
/// </summary>
[StructLayout(LayoutKind.Auto)]
[InlineArray(4)]
internal struct Buffer4<T0> {
    private T0 element;
}

internal interface IDeviceSession : IDisposable {
    System.Threading.Tasks.Task SendMessageAsync(Guid p0, CacheKey.TaggedKey p1);

    System.Collections.Generic.IAsyncEnumerable<CacheKey.MarkedKey> ReceiveMessagesAsync(
        int p0, System.Threading.CancellationToken p1);

    /// <summary>
    /// This overload also takes a Guid alongside the count and the token.
    /// </summary>
    System.Collections.Generic.IAsyncEnumerable<CacheKey.MarkedKey> ReceiveMessagesAsync(
        int p0, Guid p1, System.Threading.CancellationToken p2);
}

public interface IResultHolder<T0> {
    T0 Result { get; }
}

internal interface IStartable {
    void Initialize();
}
