/*
 * Builds a folder tree from directory responses. Each node comes from one response and is linked
 * upward by SetParent, which also appends it to the parent's Children. Path walks parent links,
 * and Find searches the subtree depth-first.
 */
using LegacyRouterConfigurator.APIClient;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

internal sealed class DirectoryFolder : INotifyPropertyChanged
{
  public readonly Guid Id;
  public readonly string Name;
  public bool IsWritable;
  public readonly ObservableCollection<DirectoryFolder> Children;
  private DirectoryFolder ParentDirectory;

  public DirectoryFolder(DirectoryFolderResponse response, string name = null)
  {
    Id = response.Id;
    Name = name ?? response.Name;
    // The folder is writable only when the response lists the "AddDirectory" operation.
    IsWritable = response.AllowedOperations.Contains("AddDirectory");
    Children = new ObservableCollection<DirectoryFolder>();
  }

  /// <summary>
  /// The root has an empty path and its name never appears; for root → "A" → "B", B's path is
  /// "A/B".
  /// </summary>
  public string Path { get { return ParentDirectory == null ? string.Empty : ParentDirectory.Path + (ParentDirectory.Path != string.Empty ? "/" : string.Empty) + Name; } }

  public void SetParent(DirectoryFolder parent)
  {
    ParentDirectory = parent;
    if (ParentDirectory != null) ParentDirectory.Children.Add(this);
  }

  public DirectoryFolder Find(Guid id)
  {
    return Find(DirectoryEntry => DirectoryEntry.Id == id);
  }

  public DirectoryFolder Find(Func<DirectoryFolder, bool> predicate)
  {
    // Tests this node first, then each child's subtree in order, returning the first match or
    // null; null children are skipped.
    if (predicate(this)) return this;
    DirectoryFolder FoundSubdirectory = null;
    foreach (DirectoryFolder Dir in Children)
    {
      if (Dir == null) continue;
      FoundSubdirectory = Dir.Find(predicate);
      if (FoundSubdirectory != null) return FoundSubdirectory;
    }
    return null;
  }

  public event PropertyChangedEventHandler PropertyChanged;

  protected void OnPropertyChanged(string propertyName)
  {
    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
  }
}
