using System;

/// <summary>A file or folder in a file browser pane.</summary>
internal sealed partial class FileItem
{
    public string Name { get; set; }

    public string DisplayName { get; set; }

    public long Size { get; set; }

    public bool IsFolder { get; set; }

    public DateTime? DateModified { get; set; }
}
