/*
 * Immutable record holding a title, a header array, separate visible and enabled flags, three byte
 * arrays and a list of byte-pair entries. Every field is readonly and set once by the constructor,
 * which keeps the given arrays and list without copying them.
 */
using System.Collections.Generic;

internal sealed class DetailedConfigRecord
{
    public readonly string Title;

    public readonly byte[] Header;

    public readonly bool IsVisible;

    public readonly byte[] FirstChunk;

    public readonly byte[] SecondChunk;

    public readonly byte[] ThirdChunk;

    public readonly bool IsEnabled;

    public readonly IReadOnlyList<BytePair> Entries;

    public DetailedConfigRecord(string title, byte[] header, bool isVisible, byte[] firstChunk, byte[] secondChunk, byte[] thirdChunk, bool isEnabled, IReadOnlyList<BytePair> entries)
    {
       Title = title;
       Header = header;
       IsVisible = isVisible;
       FirstChunk = firstChunk;
       SecondChunk = secondChunk;
       ThirdChunk = thirdChunk;
       IsEnabled = isEnabled;
       Entries = entries;
    }
}
