/// <summary>
/// Connection status that is always online.
/// </summary>
internal sealed partial class AlwaysOnlineStatus : DeviceConnectionViewModel2
{
    /// <summary>
    /// Checks whether this back-end is configured to be always online.
    /// </summary>
    public override bool IsOnline {
        get {
            // Always reports online regardless of any device state.
            return true;
        }
    }

    /// <summary>
    /// Gets the device connection status.
    /// </summary>
    public override Shell.ConnectionStatus DeviceConnectionStatus {
        get {
            // Reports Disconnected even though IsOnline is true; callers read the two properties
            // separately.
            return Shell.ConnectionStatus.Disconnected;
        }
    }
}
