/// <summary>Why the VPN was disconnected (OwnedName.Reason).</summary>
internal enum DisconnectReason
{
    None,
    User,
    Peer,
    Error,
}
