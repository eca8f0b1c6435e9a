using System;
using System.Collections.Generic;

/// <summary>Orders file browser entries: folders first, then by the key, ascending (1) or descending (-1).</summary>
internal sealed class FileSystemItemComparer : IComparer<FileItem>
{
    private readonly SortKey _key;
    private readonly int _direction;

    public FileSystemItemComparer(SortKey key, int direction)
    {
        _key = key;
        _direction = direction;
    }

    internal enum SortKey
    {
        Name,
        Size,
        DateModified,
    }

    public int Compare(FileItem x, FileItem y)
    {
        if (x.IsFolder != y.IsFolder)
        {
            return x.IsFolder ? -1 : 1;
        }

        var order = _key switch
        {
            SortKey.Size => x.Size.CompareTo(y.Size),
            SortKey.DateModified => Nullable.Compare(x.DateModified, y.DateModified),
            _ => string.Compare(x.DisplayName ?? x.Name, y.DisplayName ?? y.Name, StringComparison.OrdinalIgnoreCase),
        };
        return order * _direction;
    }
}
