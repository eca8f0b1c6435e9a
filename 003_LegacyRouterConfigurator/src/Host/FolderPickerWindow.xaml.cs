using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Configurator;

/// <summary>Picks a folder of the session's directory (Session.DirectoryViewModel; its first entry is the root).</summary>
public partial class FolderPickerWindow : Window
{
    private readonly List<DirectoryNode> roots = new List<DirectoryNode>();

    public FolderPickerWindow()
    {
        InitializeComponent();
        Owner = Configurator.AppContext.MainWindow;
        DirectoryFolder root = Configurator.AppContext.Session.DirectoryViewModel?.FirstOrDefault();
        if (root != null) roots.Add(ToNode(root));
        Folders.ItemsSource = roots;
    }

    /// <summary>True when the user confirmed a selection.</summary>
    internal bool? FinalResult { get; private set; }

    internal DirectoryNode GetSelectedFolder() => Folders.SelectedItem as DirectoryNode;

    private static DirectoryNode ToNode(DirectoryFolder folder)
    {
        var node = new DirectoryNode(folder) { IsExpanded = true };
        node.Children.AddRange(folder.Children.Select(ToNode));
        return node;
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        FinalResult = true;
        DialogResult = true;
    }
}
