/*
 * Immutable bundle of a title, an active flag, three byte arrays and a list of byte pairs, all set
 * once in the constructor. The arrays and the list are held as the same references that were
 * passed in.
 */
using System.Collections.Generic;

internal sealed class ConfigRecord
{
    public readonly string Title;

    public readonly bool IsActive;

    public readonly byte[] FirstChunk;

    public readonly byte[] SecondChunk;

    public readonly byte[] ThirdChunk;

    public readonly IReadOnlyList<BytePair> Items;

    public ConfigRecord(string title, bool isActive, byte[] firstChunk, byte[] secondChunk, byte[] thirdChunk, IReadOnlyList<BytePair> items)
    {
       Title = title;
       IsActive = isActive;
       FirstChunk = firstChunk;
       SecondChunk = secondChunk;
       ThirdChunk = thirdChunk;
       Items = items;
    }
}
