/*
 * Runs a two-pane file transfer in which each pane holds a browser node set through the setters.
 * The left pane's selected files are sent out through UploadFiles, and the right pane's selected
 * files are fetched through DownloadFiles into the left pane's path. Each command is enabled only
 * while both panes exist, the source pane allows transfers and the session is not already
 * transferring.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

internal sealed class FileTransferViewModel
{
    private readonly RemoteDeviceSession _session;
    private IFileBrowserNode _leftPane;
    private IFileBrowserNode _rightPane;
    private ICommand _transferFromLeftCommand;
    private ICommand _transferFromRightCommand;

    public FileTransferViewModel(RemoteDeviceSession session)
    {
        _session = session;
    }

    public IFileBrowserNode GetLeftPane()
    {
        return _leftPane;
    }

    public void SetLeftPane(IFileBrowserNode value)
    {
        _leftPane = value;
    }

    public IFileBrowserNode GetRightPane()
    {
        return _rightPane;
    }

    public void SetRightPane(IFileBrowserNode value)
    {
        _rightPane = value;
    }

    public ICommand GetTransferFromLeftCommand()
    {
        // The command is built on first request and then cached, so every call returns the same
        // instance; its delegates read the panes when invoked, so pane changes take effect without
        // rebuilding it.
        return _transferFromLeftCommand ??= new RelayCommand2(_ => TransferFromLeft(), _ => CanTransferFromLeft());
    }

    public ICommand GetTransferFromRightCommand()
    {
        return _transferFromRightCommand ??= new RelayCommand2(_ => TransferFromRight(), _ => CanTransferFromRight());
    }

    public void TransferFromLeft()
    {
        if (GetLeftPane() == null || GetRightPane() == null)
        {
            return;
        }

        List<FileItem> files = GetLeftPane().SelectedFiles;
        string sourcePath = GetLeftPane().FullPath;
        // Nothing is sent without a selection or a source path; the third UploadFiles argument is
        // always null here.
        if (files == null || files.Count == 0 || string.IsNullOrEmpty(sourcePath))
        {
            return;
        }

        _session.UploadFiles(sourcePath, files, null);
    }

    public void TransferFromRight()
    {
        if (GetLeftPane() == null || GetRightPane() == null)
        {
            return;
        }

        List<FileItem> files = GetRightPane().SelectedFiles;
        string sourcePath = GetRightPane().FullPath;
        string targetPath = GetLeftPane().FullPath;
        // Here the left pane's path is the download target, so an empty target also stops the
        // transfer.
        if (files == null || files.Count == 0 || string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath))
        {
            return;
        }

        _session.DownloadFiles(targetPath, sourcePath, files);
    }

    private bool CanTransferFromLeft()
    {
        if (GetLeftPane() == null || GetRightPane() == null || !GetLeftPane().CanTransferFiles)
        {
            return false;
        }

        // A running transfer disables both commands, so a second one cannot start on top of it.
        return !_session.IsTransferingFiles;
    }

    private bool CanTransferFromRight()
    {
        if (GetLeftPane() == null || GetRightPane() == null || !GetRightPane().CanTransferFiles)
        {
            return false;
        }

        return !_session.IsTransferingFiles;
    }

    public bool HasOversizedFiles(List<FileItem> files)
    {
        // Only clients older than the version constant are checked, and a null list gives false.
        // Folders never count; 2,147,483,648 bytes exceeds int.MaxValue, but 2,147,483,647 does
        // not.
        if (_session.ClientVersion < ZensatiaVersions.Version9_0_0_19 && files != null)
        {
            return files.Any(file => !file.IsFolder && file.Size > int.MaxValue);
        }

        return false;
    }
}
