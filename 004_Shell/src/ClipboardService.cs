using System.Collections.Generic;

/// <summary>Files copied in one pane (local or a session's) to be pasted into another.</summary>
internal sealed class ClipboardService
{
    private RemoteDeviceSession _sourceSession;
    private List<FileItem> _selectedFiles;
    private string _localDirectory;
    private string _remoteDirectory;

    /// <summary>Keeps a copy: from a session (remote files) when one is given, else local files.</summary>
    public void Copy(RemoteDeviceSession sourceSession, List<FileItem> files, string localDirectory, string remoteDirectory)
    {
        _sourceSession = sourceSession;
        _selectedFiles = files;
        _localDirectory = localDirectory;
        _remoteDirectory = remoteDirectory;
    }

    public RemoteDeviceSession GetSourceSession() => _sourceSession;

    public List<FileItem> GetSelectedFiles() => _selectedFiles;

    public string GetLocalDirectory() => _localDirectory;

    public string GetRemoteDirectory() => _remoteDirectory;

    // The local file view's names for the same copy: the session the files came from, the files,
    // and the local folder they are pasted into.
    public RemoteDeviceSession ThisClipboard() => _sourceSession;

    public List<FileItem> TransferFiles() => _selectedFiles;

    public string GetFullPathForTransfer() => _localDirectory;

    public void SetFullPathForTransfer(string localDirectory) => _localDirectory = localDirectory;
}
