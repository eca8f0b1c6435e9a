/// <summary>How the VPN reaches the device's network.</summary>
internal enum DeviceConnectionMode
{
    TAP,
    Bridge,
    NTAP,
}
