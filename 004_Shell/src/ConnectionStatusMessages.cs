/// <summary>
/// The text of a session's failed connection: the VPN's error (its code's text, or the generic
/// error for a code without one); empty while nothing failed.
/// </summary>
internal static class ConnectionStatusMessages
{
    public static string GetConnectionStatusMessage(RemoteDeviceSession session)
    {
        var vpn = session.VpnInitiator;
        // A failed attempt stops the VPN and keeps its code until the next attempt starts.
        if (vpn.ErrorCode == ErrorCodeKind.None && vpn.vpnStatus != VpnStatus.Error)
            return string.Empty;

        var message = vpn.ErrorCode.GetErrorMessage();
        return string.IsNullOrEmpty(message)
            ? LocalizationResources.LocalizationResources_DeviceConnection.GenericError
            : message;
    }
}
