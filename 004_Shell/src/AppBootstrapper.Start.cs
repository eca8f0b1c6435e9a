namespace Shell;

internal static partial class AppBootstrapper
{
    /// <summary>
    /// A cloud start (a target on the command line) opens the connecting window to it through the
    /// relay; a LAN start asks for the device in the connection dialog, one window per device
    /// address (a second start for the same address brings this window forward).
    /// </summary>
    static partial void StartConnection(MainWindow2 window, StartOptions options)
    {
        var settings = new DefaultConnectionSettings();
        var clientOptions = new ServiceHost(new ActionRunner(), options.ConfigName);
        if (options.IsCloud)
        {
            var cloud = new DeviceConnectionViewModel(window, options.ConfigName, options.ApiAddress, options.AccountGuid, options.TargetId, options.LoginGuid,
                options.ProSessionGuid, options.IsInteractive, options.ClientId, settings, Logs, options.OptionsValue, clientOptions);
            _ = cloud.OpenConnectingWindowAsync();
            return;
        }

        var lan = new DeviceConnectionViewModel(window, options.ClientId, settings, Logs, options.OptionsValue, clientOptions);
        _ = lan.ConnectAsync(new SingleInstanceGuard(window));
    }
}
