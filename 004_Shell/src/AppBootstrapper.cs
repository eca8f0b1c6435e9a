using System;
using System.IO;
using System.Windows;
using Serilog;
using Serilog.Extensions.Logging;

namespace Shell;

/// <summary>
/// The client's start: the log, the UI language, the main window and the connection its command
/// line names (see StartOptions). The rest of the client reaches the main window through here.
/// </summary>
internal static partial class AppBootstrapper
{
    public static MainWindow2 MainWindow { get; private set; } = null!;

    /// <summary>The signed-in user: the name the main window shows (the cloud user or the device address).</summary>
    public static MainWindow2 UserInfo => MainWindow;

    public static string ErrorCaption => BrandingResources.AppResources.ProductDisplayName;

    /// <summary>The log folder under the settings folder; a LAN connection logs to a subfolder per device.</summary>
    public static string LogDirectory { get; private set; } = string.Empty;

    private static readonly LogConfigurator Logs = new LogConfigurator();

    public static void ShowError(string message)
    {
        MainWindow.Dispatcher.Invoke(() => MessageBoxHelper.ShowMessageWithButtons(message, ErrorCaption, MessageKind.Error, false, string.Empty));
    }

    public static void Start(string[] args)
    {
        ConfigStore store = ConfigStore.GetInstance();
        LogDirectory = Path.Combine(store.GetRootFolder(), "Logs");
        Logs.Configure(LogConfiguration.ConfigureFileLogging(LogDirectory));

        StartOptions options;
        try
        {
            options = StartOptions.Parse(args);
        }
        catch (Exception e) when (e is ArgumentException or FormatException)
        {
            Log.Logger.Error(e.Message);
            MessageBoxHelper.ShowMessageWithButtons(e.Message, ErrorCaption, MessageKind.Error, false, string.Empty);
            Application.Current.Shutdown(1);
            return;
        }

        new LanguageService(new XmlSettingsStore(store.GetRootFolder()), Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<LanguageService>(new SerilogLoggerFactory(Log.Logger))).SetLanguage(options.Language);

        MainWindow = new MainWindow2();
        Application.Current.MainWindow = MainWindow;
        StartConnection(MainWindow, options);
    }

    /// <summary>Creates the main window's DeviceConnectionViewModel and starts its connection (AppBootstrapper.Start.cs).</summary>
    static partial void StartConnection(MainWindow2 window, StartOptions options);
}
