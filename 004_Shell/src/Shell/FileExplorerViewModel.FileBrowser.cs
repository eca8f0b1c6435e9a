using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Shell;

/// <summary>The local disk's pane of the two-pane transfer view.</summary>
internal sealed partial class FileExplorerViewModel : IFileBrowserViewModel
{
    private ICommand? renameCommand;
    private ICommand? deleteCommand;
    private ICommand? newFolderCommand;
    private readonly Dictionary<Action, NotifyCollectionChangedEventHandler> folderObservers = new();

    public ICommand RenameCommand => renameCommand ??= new RelayCommand2(name => RenameSelectedFile((string)name), _ => IsRenameEnabled);

    public ICommand DeleteCommand => deleteCommand ??= new RelayCommand2(_ => DeleteSelectedFiles());

    public ICommand NewFolderCommand => newFolderCommand ??= new RelayCommand2(name => CreateFolder((string)name));

    public void StopObservingFolderChanged(Action handler)
    {
        if (folderObservers.Remove(handler, out NotifyCollectionChangedEventHandler? observer))
            FolderItems.CollectionChanged -= observer;
    }

    public void ObserveFolderChanged(Action handler) =>
        FolderItems.CollectionChanged += folderObservers[handler] = (_, _) => handler();
}
