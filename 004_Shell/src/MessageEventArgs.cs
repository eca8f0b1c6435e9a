using System;

/// <summary>Tells that a session was opened (WebViewHost.OnLaunchedAsync, ActionPanel.OnAction).</summary>
internal sealed class MessageEventArgs : EventArgs
{
    private readonly RemoteDeviceSession payload;

    public MessageEventArgs(RemoteDeviceSession payload) => this.payload = payload;

    public RemoteDeviceSession GetPayload() => payload;
}
