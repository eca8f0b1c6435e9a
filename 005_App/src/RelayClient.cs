using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

/// <summary>
/// One exchange with the devices: requests are encoded into frames and written to the stream,
/// replies are read back, fragments are joined and every whole reply is handed on as a key.
/// </summary>
internal sealed class RelayClient(IFrameStream stream, IPacketCodec codec, ILogger<RelayClient> logger) : IDeviceSession
{
    private readonly Guid instanceId = Guid.NewGuid();
    private readonly TimedCache fragments = new TimedCache();
    private uint nextFrameId;
    private uint nextMessageNumber;

    /// <summary>
    /// The header names the device (TypeId, empty for a broadcast) and the message type (Flags);
    /// Length carries this session's message number, which keeps the fragments of one message
    /// together on the receiving side.
    /// </summary>
    public async Task SendMessageAsync(Guid deviceId, CacheKey.TaggedKey message)
    {
        var record = new BinaryRecord(1, 0, deviceId, instanceId, BitConverter.GetBytes(nextFrameId), (ushort)message.GetTag(), nextMessageNumber++);
        IReadOnlyList<byte[]> frames = codec.Encode(record, message);
        nextFrameId += (uint)frames.Count;
        foreach (byte[] frame in frames)
        {
            await stream.WriteAsync(frame, frame.Length);
        }
    }

    public async IAsyncEnumerable<CacheKey.MarkedKey> ReceiveMessagesAsync(int timeout, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (byte[] frame in stream.ReadFramesAsync(timeout, cancellationToken))
        {
            CacheKey.MarkedKey? message = null;
            try
            {
                message = ReadFrame(frame);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Dropped a frame that does not decode");
            }

            if (message is not null)
            {
                yield return message;
            }
        }
    }

    /// <summary>
    /// Only replies from the given device.
    /// </summary>
    public async IAsyncEnumerable<CacheKey.MarkedKey> ReceiveMessagesAsync(int timeout, Guid deviceId, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (CacheKey.MarkedKey message in ReceiveMessagesAsync(timeout, cancellationToken))
        {
            if (message is CacheKey.GuidKey reply && reply.GetIdentifier() == deviceId)
            {
                yield return message;
            }
        }
    }

    /// <summary>
    /// Returns null while a fragmented message still misses parts.
    /// </summary>
    private CacheKey.MarkedKey? ReadFrame(byte[] frame)
    {
        BinaryRecord record = codec.Decode(frame);
        int headerSize = record.GetHeaderSize();
        if (frame.Length < headerSize + record.Kind)
        {
            throw new ChunkException();
        }

        byte[] body = frame.AsSpan(headerSize, record.Kind).ToArray();
        if (record.Multiplier > 1)
        {
            fragments.RemoveExpired();
            ChunkAssembler assembler = fragments.GetOrAdd(record.TypeId, record.Length);
            assembler.SetChunkCount(record.Multiplier);
            assembler.StoreChunk(frame, headerSize, record.Kind, record.Start);
            if (!assembler.IsComplete())
            {
                return null;
            }

            fragments.Remove(assembler);
            body = assembler.Assemble();
            record.Kind = (ushort)body.Length;
        }

        return codec.BuildFrame(record, body);
    }

    public void Dispose()
    {
        fragments.Clear();
        stream.Dispose();
    }
}
