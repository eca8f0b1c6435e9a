/*
 * Collects the numbered byte chunks of one session and joins them, in chunk-number order, into one
 * buffer. SetChunkCount must run before StoreChunk, because it creates the slot list that
 * StoreChunk fills by index. Each stored chunk refreshes the activity tick. IsComplete,
 * ComputeTotalLength and Assemble all treat an empty slot as a missing chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ChunkAssembler
{
    private Guid _sessionId;

    private ushort _port;

    private uint _expectedLength;

    private uint _chunkCount;
    /// <summary>
    /// Environment.TickCount milliseconds, taken at construction and again after each stored chunk.
    /// </summary>
    private int _lastActivityTick;

    private List<byte[]> _chunks = new List<byte[]>();

    public ChunkAssembler(Guid sessionId, uint expectedLength)
    {
       _sessionId = sessionId;
       _expectedLength = expectedLength;
       _lastActivityTick = Environment.TickCount;
    }

    public Guid GetSessionId()
    {
        return _sessionId;
    }

    public ushort GetPort()
    {
        return _port;
    }

    public void SetPort(ushort value)
    {
        _port = value;
    }

    public uint GetExpectedLength()
    {
        return _expectedLength;
    }

    public uint GetChunkCount()
    {
        return _chunkCount;
    }

    public void SetChunkCount(uint value)
    {
        // A count equal to the number of slots already held keeps the stored chunks. Any other
        // value discards them and creates that many empty slots.
        if (value == _chunks.Count)return;
        
        _chunkCount = value;
        _chunks = Enumerable.Repeat(Array.Empty<byte>(), (int)_chunkCount).ToList();
    }

    public int GetLastActivityTick()
    {
        return _lastActivityTick;
    }

    public bool IsComplete()
    {
        // With no slots, for example before SetChunkCount, TrueForAll on the empty list yields
        // true.
        return _chunks.TrueForAll(x => x != null && x.Length > 0);
    }

    public void StoreChunk(byte[] buffer, int offset, int count, uint number)
    {
        // Rejects empty chunks, since a zero-length slot would still read as missing, and rejects
        // numbers beyond the slots.
        if (count <= 0 || number >= _chunkCount)
        {
            throw new ChunkException();
        }
        // The bytes are copied into a new array, so the caller may reuse its buffer.
        _chunks[(int)number] = new byte[count];
        Buffer.BlockCopy(buffer, offset, _chunks[(int)number], 0, count);
        _lastActivityTick = Environment.TickCount;
    }

    public int ComputeTotalLength()
    {
        // For example, chunks of 3 and 5 bytes give 8. Any empty slot returns -1 instead.
        int num = 0;
        foreach (byte[] chunk in _chunks)
        {
            if (chunk == null || chunk.Length == 0)
                return -1;
            num += chunk.Length;
        }
        return num;
    }

    public byte[] Assemble()
    {
        int num1 = ComputeTotalLength();
        if (num1 < 0)
        {
            throw new ChunkException();
        }
        byte[] numArray = new byte[num1];
        int num2 = 0;
        foreach (byte[] fileBuffer in _chunks)
        {
            // Rechecks each chunk while copying, so a slot emptied since the length was summed, or
            // a size overrun, throws instead of writing out of range.
            if (fileBuffer == null || fileBuffer.Length == 0 || num2 + fileBuffer.Length > num1)
                throw new ChunkException();

            Buffer.BlockCopy(fileBuffer, 0, numArray, num2, fileBuffer.Length);
            num2 += fileBuffer.Length;
        }
        return numArray;
    }
}
