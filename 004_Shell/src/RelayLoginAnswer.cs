/// <summary>
/// The relay's answer to a login request (ChannelEvent.ConnectionCommand): the login code and, once
/// the device took the session, the device's record.
/// </summary>
internal sealed class RelayLoginAnswer
{
    public LoginResponseCode Code;
    public int Attempts;
    public DeviceRecord Device;
}
