using System;
using System.Windows;

/// <summary>Shown while the user signs in at the identity provider; closing it by hand cancels the sign-in.</summary>
public partial class SessionDialog : Window
{
    public SessionDialog()
    {
        InitializeComponent();
        Owner = Configurator.AppContext.MainWindow;
    }

    /// <summary>Run when the user closes the dialog (cleared before the sign-in closes it).</summary>
    internal Action CancelRequested { get; set; }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        CancelRequested?.Invoke();
    }
}
