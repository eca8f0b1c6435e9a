/// <summary>Why this machine was disconnected from the VPN: the reason and its text.</summary>
internal sealed class OwnedName
{
    public OwnedName(DisconnectReason reason, string text)
    {
        Reason = reason;
        Text = text;
    }

    public DisconnectReason Reason { get; set; }

    public string Text { get; set; }
}
