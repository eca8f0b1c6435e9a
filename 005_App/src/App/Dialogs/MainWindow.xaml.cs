/*
 * Main window that exposes its DataContext and Show only through explicit IDataContextHost
 * members, so callers can bind and display it without depending on the window type.
 */
namespace App.Dialogs;

using System.Windows;

public sealed partial class MainWindow : Window,
    IDataContextHost {
    public MainWindow() {
        InitializeComponent();
    }

    object IDataContextHost.GetDataContext() {
        return DataContext;
    }

    void IDataContextHost.SetDataContext(object p0) {
        DataContext = p0;
    }

    void IDataContextHost.ShowWindow() {
        Show();
    }
}
