using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>One pane of the two-pane file browser: the local folders or a device session's.</summary>
internal interface IFileBrowserNode
{
    IFileBrowserNode PartnerControl { get; set; }

    ObservableCollection<FileItem> FolderItems { get; }

    string FullPath { get; }

    bool IsRemote { get; }

    bool IsTransferingFiles { get; }

    bool CanTransferFiles { get; }

    FileItem SelectedFile { get; set; }

    List<FileItem> SelectedFiles { get; }

    void NavigateTo(string path);

    void NavigateUp();

    void NavigateBack();
}
