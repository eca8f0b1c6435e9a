using System;

/// <summary>The session's hooks into its window: the file manager is told when a folder listing changed.</summary>
internal sealed class DeviceUiFeatures
{
    public Action<Sender, object> FileManagerEventHandler { get; set; }

    public Action<Sender, object> GetFileManagerEventHandler() => FileManagerEventHandler;

    /// <summary>A chat line from a participant on the device.</summary>
    public event Action<string, string> ChatMessageReceived;

    public void RaiseChatMessageReceived(string participant, string message) => ChatMessageReceived?.Invoke(participant, message);
}
