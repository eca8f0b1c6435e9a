using System;
using Shell;

/// <summary>Tells the chat panel a session is now shown in (WebViewHost.OnSessionChanged).</summary>
internal sealed class ValueEventArgs : EventArgs
{
    private readonly RemoteChatPanel value;

    public ValueEventArgs(RemoteChatPanel value) => this.value = value;

    public RemoteChatPanel GetValue() => value;
}
