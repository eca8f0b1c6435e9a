using System;
using System.Collections.Generic;
using System.Windows.Input;

/// <summary>The device's pane of the two-pane transfer view.</summary>
internal sealed partial class RemoteDeviceSession : IFileBrowserViewModel
{
    private ICommand? renameCommand;
    private ICommand? deleteCommand;
    private ICommand? newFolderCommand;
    private readonly Dictionary<Action, Action<Sender, object>> folderObservers = new();

    public ICommand RenameCommand => renameCommand ??= new RelayCommand2(name => RequestFileRename((string)name), _ => IsRenameEnabled);

    /// <summary>No request of this client deletes a file on the device, so it never runs.</summary>
    public ICommand DeleteCommand => deleteCommand ??= new RelayCommand2(_ => { }, _ => false);

    public ICommand NewFolderCommand => newFolderCommand ??= new RelayCommand2(name => CreateRemoteFolder((string)name));

    /// <summary>Stops running a handler given to ObserveFolderChanged.</summary>
    public void StopObservingFolderChanged(Action handler)
    {
        if (folderObservers.Remove(handler, out Action<Sender, object>? observer))
            uiFeatures.FileManagerEventHandler -= observer;
    }

    /// <summary>Runs the handler whenever a folder listing has been refreshed.</summary>
    public void ObserveFolderChanged(Action handler) =>
        uiFeatures.FileManagerEventHandler += folderObservers[handler] = (sender, _) => { if (sender == Sender.FolderRefreshed) handler(); };
}
