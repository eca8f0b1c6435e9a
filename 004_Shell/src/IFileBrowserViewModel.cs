using System;
using System.Windows.Input;

/// <summary>
/// A pane of the two-pane transfer view (Shell.DeviceFilesView): a folder browser with the rename,
/// delete and new-folder commands (rename and new folder take the name as their one argument) and a
/// callback for a refreshed listing, which the view hands back when it shows another pane.
/// </summary>
internal interface IFileBrowserViewModel : IFileBrowserNode
{
    ICommand RenameCommand { get; }

    ICommand DeleteCommand { get; }

    ICommand NewFolderCommand { get; }

    void StopObservingFolderChanged(Action handler);

    void ObserveFolderChanged(Action handler);
}
