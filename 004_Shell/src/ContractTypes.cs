using System;

// Types that Contracts.cs, Delegates.cs and the channel/stream/document interfaces name but that
// are not in the repo. Partial, so members a caller uses go in a file beside this one.

/// <summary>An ICE candidate for the audio call: its text and its media line index.</summary>
public sealed partial class TextToken
{
    private readonly int length;

    public TextToken(string text, int length)
    {
        Text = text;
        this.length = length;
    }

    public string Text { get; }

    public int GetLength() => length;
}

/// <summary>A session description (offer or answer) for the audio call.</summary>
public sealed partial class TextValue
{
    public TextValue(string text)
    {
        Text = text;
    }

    public string Text { get; }
}

internal sealed partial class ScreenRectUpdate { }

internal sealed partial class CursorInfo { }

internal sealed partial class ProxyConnection { }

internal sealed partial class MessageEventArgs2 : EventArgs { }

internal sealed partial class ProgressInfo { }

internal sealed partial class Pairing { }

internal sealed partial class FileItem { }

internal partial interface Item3 { }

internal sealed partial class ConnectionEventArgs : EventArgs { }

internal sealed partial class ItemEventArgs : EventArgs { }

internal partial interface ICryptoService { }

internal partial interface ISequence { }

internal partial interface IActivatable { }

internal partial interface IRefreshable { }

internal enum TransportKind2
{
    Unknown,
    Direct,
    Relay,
}

/// <summary>Outcome of setting up the local VPN adapter.</summary>
internal enum AttachTarget
{
    SUCCESS,
    FAILED,
    ERROR,
    UnexpectedError,
    DeviceServiceError,
    VirtualAdapterNotInstalled,
    AddressConfigurationError,
    SetVirtualAdapterIPError,
}

/// <summary>Why a file operation on the device failed (or Ok / Success).</summary>
internal enum InsertPosition
{
    None,
    Ok,
    Success = Ok,
    Skipped,
    AccessDenied,
    NotFound,
    Exists,
    FileExists,
    FileExistsAccessDenied,
    DirectoryExists,
    FolderAlreadyExists,
    DirectoryDoesNotExists,
    TargetMissing,
    InvalidName,
    DiskFull,
    CannotList,
    CannotOpen,
    CannotCreateDirectory,
    CreateDirectoryFailed,
    CreateDirectoryAccessDenied,
    CreateFolderFailed,
    AccessDirectoryError,
    AccessDirectoryAccessDenied,
    DeleteFailed,
    DeleteFileFailed,
    DeleteFileAccessDenied,
    DeleteDirectoryFailed,
    DeleteDirectoryAccessDenied,
    DeleteFolderFailed,
    RenameDirectoryFailed,
    RenameDirectoryAccessDenied,
    ReadError,
    ReadFileFailed,
    ReadFileAccessDenied,
    WriteFileFailed,
    WriteFileAccessDenied,
}
