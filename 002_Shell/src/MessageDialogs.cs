using System.Windows;

internal enum MessageSeverity
{
    Information,
    Error
}

/// <summary>
/// The applet's message boxes. The plain message box has no topmost flag or button label, so
/// those two arguments are not used.
/// </summary>
internal static class MessageDialogs
{
    public static void eev(string message, string caption, MessageSeverity severity, bool topmost, string buttonText)
    {
        MessageBox.Show(message, caption, MessageBoxButton.OK,
            severity == MessageSeverity.Error ? MessageBoxImage.Error : MessageBoxImage.Information);
    }

    public static void eev(string message, string caption, bool topmost, string buttonText)
    {
        eev(message, caption, MessageSeverity.Information, topmost, buttonText);
    }
}
