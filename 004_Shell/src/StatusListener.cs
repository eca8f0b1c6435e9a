/// <summary>Told the VPN's new status each time it changes.</summary>
internal delegate void StatusListener(object sender, VpnStatus status);
