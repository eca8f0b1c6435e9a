global using MessageSeverity = Shell.MessageKind;

/// <summary>
/// The applet's message boxes: 004_Shell's MessageBoxHelper under the names this part calls.
/// </summary>
internal static class MessageDialogs
{
    public static void ShowMessage(string message, string caption, MessageSeverity severity, bool topmost, string buttonText)
    {
        MessageBoxHelper.ShowMessageWithButtons(message, caption, severity, topmost, buttonText);
    }

    public static void ShowMessage(string message, string caption, bool topmost, string buttonText)
    {
        MessageBoxHelper.ShowMessageWithCustomOk(message, caption, topmost, buttonText);
    }
}
