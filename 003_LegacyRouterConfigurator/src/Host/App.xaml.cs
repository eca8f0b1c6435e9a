using System.IO;
using System.Windows;
using Serilog;

namespace Configurator
{
    /// <summary>
    /// The router configurator's start: the log, the session (server settings), the appearance (its saved accent colour), then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Serilog.Log.Logger = new LoggerConfiguration().MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(AppPaths.GetAppDataDir(), "Logs", "LegacyRouterConfigurator.log")).CreateLogger();
            AppContext.Session = new SettingsViewModel();
            AppContext.Theme = new ThemeSettings();
            var window = new MainWindow();
            AppContext.MainWindow = window;
            AppContext.Instance = window;
            MainWindow = window;
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Serilog.Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
