/*
 * Sets up Serilog logging to a file in the app data folder, logs the version, and passes the value
 * parsed from the command-line arguments to the language service. Startup continues only if a
 * StartupChecker acquires a fixed key, otherwise the process exits with code 1. The settings
 * window is then kept in a static field and shown, and the checker is disposed on exit.
 */
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using Microsoft.Extensions.Logging;

namespace App.Shell;

internal sealed partial class MainApp : Application, IAppHost
{
    public static ProxySettingsWindow ShellWindow;
    private StartupChecker OnlyOnceCheck;
    private readonly ILanguageService _languageService;
    private readonly ILoggerFactory _loggerFactory;

    private readonly string? appProtocol = $"{BrandingResources.AppResources.SettingsAppletProtocol}://";

    // ReSharper disable once StringLiteralTypo
    private static readonly string LogPath = Path.Combine(AppDataLocator.GetAppDataPath(), "SettingsApplet.log");

    public MainApp()
    {
        // 初始化日志
        Log.Logger = LoggingFactory.CreateConfiguration(LogPath).CreateLogger();
        //使用 LoggerFactory 创建日志工厂
        _loggerFactory = new LoggerFactory().AddSerilog(Log.Logger);
        
        // Registered after Log.Logger is assigned, because the handler writes through that logger.
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        
        // ------------------------------ 进程协议 ------------------------------
        var assemblyVersion = PlatformHelper.GetAssemblyVersion();
        var currentVersion = $"{assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}.{assemblyVersion.Revision}";
        _loggerFactory.CreateLogger<MainApp>().LogInformation( "Settings App.{App}.{Version}",
            "Version",currentVersion);
        
        string? protocolUriString = string.Empty;
        var endpoint = Environment.GetCommandLineArgs();
        if (endpoint.Length > 1)
        {
            // GetCommandLineArgs puts the executable path first, so it is skipped.
            var arg = endpoint.Skip(1).ToArray();
            var parseResult =
                new ArgumentParser(_loggerFactory.CreateLogger<ArgumentParser>()).ParseArguments(arg,
                    appProtocol);
            // Any other result kind makes the as-cast yield null, so the language service may
            // receive null as well as an empty string.
            protocolUriString = (parseResult as ArgumentParser.ParseResult.ValueResult)?.GetValue();
        }
        var sessionManager = new SessionManager(_loggerFactory.CreateLogger<SessionManager>(), LoggingFactory.GetLevelSwitch());
        _languageService = new LanguageService(sessionManager, _loggerFactory.CreateLogger<LanguageService>());
        _languageService.SetCurrentLanguage(protocolUriString);
    }

    public void ExitApp()
    {
        ShellWindow.ActivateAsync();
    }
    [System.Runtime.CompilerServices.SpecialName]
    public Window GetShellWindow()
    {
        return ShellWindow;
    }

    private void OnAppStartup(object sender, StartupEventArgs e)
    {
        //检查程序是否已经运行
        OnlyOnceCheck = new StartupChecker(this);
        if (!OnlyOnceCheck.TryAcquire("dje_zX3T18BBJ0N1Z9P06T1AIA2DQV6TW_ejd"))
        {
            Shutdown(1);
            return;
        }
        
        ProxySettingsWindow app = new ProxySettingsWindow(new ProxySettingsViewModel(_languageService));
        ShellWindow = app;
        // BeginInvoke queues Show so it runs after the startup handler has returned.
        Dispatcher.BeginInvoke(new Action(delegate
        {
            app.Show();
        }));
    }
    
    private void OnAppExit(object sender, ExitEventArgs e)
    {
        // The checker is null when startup never ran, hence the null-conditional call.
        OnlyOnceCheck?.Dispose();
    }
    
    [SecurityCritical]
    private static void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject may be a non-Exception object, in which case the entry is logged without
        // an exception.
        Log.Logger.Fatal(e.ExceptionObject as Exception, "处理程序域的未处理异常。");
    }

}
