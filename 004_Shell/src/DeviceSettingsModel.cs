using System.Collections.Generic;

/// <summary>
/// Holds the device session settings and gives access to the clipboard.
/// </summary>
internal sealed class DeviceSettingsModel : ClipboardService
{
    /// <summary>
    /// Active device session.
    /// </summary>
    private RemoteDeviceSession? connection;

    /// <summary>
    /// File items.
    /// </summary>
    private System.Collections.Generic.List<FileItem> entries;

    /// <summary>
    /// Title.
    /// </summary>
    private string title;

    /// <summary>
    /// Description.
    /// </summary>
    private string description;


    /// <summary>
    /// Gets the device session.
    /// </summary>
    public RemoteDeviceSession? GetConnection()
    {
        // May be null when no session has been assigned.
        return connection;
    }

    /// <summary>
    /// Sets the device session.
    /// </summary>
    public void SetConnection(RemoteDeviceSession? e)
    {
        connection = e;
    }

    /// <summary>
    /// Gets the file items.
    /// </summary>
    public System.Collections.Generic.List<FileItem> GetEntries()
    {
        // Returns the stored list itself, so changes made by the caller are visible through this
        // model.
        return entries;
    }

    /// <summary>
    /// Sets the file items.
    /// </summary>
    public void SetEntries(System.Collections.Generic.List<FileItem> e)
    {
        entries = e;
    }

    /// <summary>
    /// Gets the title.
    /// </summary>
    public string? GetTitle()
    {
        return title;
    }

    /// <summary>
    /// Sets the title.
    /// </summary>
    public void SetTitle(string? e)
    {
        title = e;
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    public string? GetDescription()
    {
        return description;
    }

    /// <summary>
    /// Sets the description.
    /// </summary>
    public void SetDescription(string? e)
    {
        description = e;
    }

    /// <summary>
    /// Gets the clipboard text.
    /// </summary>
    public string GetClipboardText()
    {
        // Uses the WPF clipboard, which must be called on an STA thread.
        return System.Windows.Clipboard.GetText();
    }

    /// <summary>
    /// Sets the clipboard content.
    /// </summary>
    /// <param name="e">The text.</param>
    public void SetClipboardText(string? e)
    {
        // Passes the value straight to the WPF clipboard, which rejects null.
        System.Windows.Clipboard.SetText(e);
    }
}
