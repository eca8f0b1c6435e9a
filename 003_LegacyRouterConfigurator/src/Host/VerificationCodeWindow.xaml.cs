using System.Windows;

/// <summary>Asks for the verification code the server sent when a password sign-in needs one.</summary>
public partial class VerificationCodeWindow : Window
{
    public VerificationCodeWindow()
    {
        InitializeComponent();
        Owner = Configurator.AppContext.MainWindow;
    }

    /// <summary>True when the user confirmed the code.</summary>
    internal bool? FinalResult { get; private set; }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        FinalResult = true;
        DialogResult = true;
    }
}
