namespace App.Dialogs;

using System;
using System.Reflection;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;

public sealed partial class App2
{
    /// <summary>
    /// Settings file of the program (also read by the language service); holds the discovery
    /// address and port where they are set.
    /// </summary>
    private readonly XmlSettingsStore settings = new XmlSettingsStore(LogConfiguration.GetSettingsFolder());

    /// <summary>
    /// Builds the discovery service, view models and main window; a second copy of the program
    /// wakes the first one and exits with code 1.
    /// </summary>
    private void OnAppStartup(object sender, StartupEventArgs e)
    {
        var messenger = new WeakReferenceMessenger();
        var discovery = new DeviceDiscoveryService(CreateRelayClient, loggerFactory.CreateLogger<DeviceDiscoveryService>());
        var viewModels = new ViewModelFactory(messenger, loggerFactory);
        var presenter = new DiscoveryPresenter(discovery, viewModels);
        var guard = new SingleInstanceGuard(presenter);
        if (!guard.TryAcquire(StringTable.px(103084727)))
        {
            Shutdown(1);
            return;
        }

        Version version = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);
        string message = string.Format(StringTable.px(103084762), version.Major, version.Minor, version.Build, version.Revision);
        loggerFactory.CreateLogger<App2>().LogInformation(StringTable.px(103084788), message);
        presenter.ShowWindow();
        // The device list runs discovery when it receives this notice, so the window fills on start.
        messenger.Send(new DeviceDiscoveredMessage());
    }
}
