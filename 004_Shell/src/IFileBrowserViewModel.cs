using System;
using System.Windows.Input;

/// <summary>
/// A pane of the two-pane transfer view (Shell.DeviceFilesView): a folder browser with the rename,
/// delete and new-folder commands (rename and new folder take the name as their one argument) and
/// callbacks for navigation and for a refreshed listing.
/// </summary>
internal interface IFileBrowserViewModel : IFileBrowserNode
{
    ICommand RenameCommand { get; }

    ICommand DeleteCommand { get; }

    ICommand NewFolderCommand { get; }

    void ObserveNavigation(Action handler);

    void ObserveFolderChanged(Action handler);
}
