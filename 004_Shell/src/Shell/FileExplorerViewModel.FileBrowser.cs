using System;
using System.Windows.Input;

namespace Shell;

/// <summary>The local disk's pane of the two-pane transfer view.</summary>
internal sealed partial class FileExplorerViewModel : IFileBrowserViewModel
{
    private ICommand? renameCommand;
    private ICommand? deleteCommand;
    private ICommand? newFolderCommand;

    public ICommand RenameCommand => renameCommand ??= new RelayCommand2(name => RenameSelectedFile((string)name), _ => IsRenameEnabled);

    public ICommand DeleteCommand => deleteCommand ??= new RelayCommand2(_ => DeleteSelectedFiles());

    public ICommand NewFolderCommand => newFolderCommand ??= new RelayCommand2(name => CreateFolder((string)name));

    public void ObserveNavigation(Action handler) =>
        PropertyChanged += (_, e) => { if (e.PropertyName == "FullPath") handler(); };

    public void ObserveFolderChanged(Action handler) =>
        FolderItems.CollectionChanged += (_, _) => handler();
}
