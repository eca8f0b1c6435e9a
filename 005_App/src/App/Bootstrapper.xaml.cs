/*
 * Sets up logging, applies a language chosen on the command line, and wires the WPF startup
 * sequence. The constructor builds a Serilog logger that writes to LogFilePath and wraps it in a
 * Microsoft logger factory that every later component draws its loggers from. Main then calls
 * ConfigureStartup before Run, because the Startup handler it registers only fires inside Run.
 * That handler builds the messenger, session factory, dispatcher and host, and checks a
 * StartupGuard. If the guard check passes, the handler logs the assembly version and shows the
 * main window.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Serilog;

namespace App
{
    public sealed partial class Bootstrapper : Application
    {
        /// <summary>
        /// Shared by the constructor, the Startup handler and CreateSessionContext, so all of them
        /// log through the same Serilog sink.
        /// </summary>
        private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Makes ConfigureStartup idempotent: a second call neither adds another Startup handler
        /// nor reloads the XAML.
        /// </summary>
        private bool contentLoaded;

        /// <summary>
        /// Static, so it is initialized before the constructor first reads it to configure the
        /// logger.
        /// </summary>
        public static readonly string LogFilePath = Path.Combine(PathProvider.GetAppDataPath(), StringTable.px(103084687));

        public Bootstrapper()
        {
            Log.Logger = LogConfiguration.CreateConfiguration(LogFilePath).CreateLogger();
            loggerFactory = new LoggerFactory().AddSerilog(Log.Logger);
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            // Element 0 of the command-line array is the executable, so arguments are parsed only
            // when more follow. With none, the language stays empty.
            string? text = string.Empty;
            if (commandLineArgs.Length > 1)
            {
                ArgumentParser argumentParser = new ArgumentParser(loggerFactory.CreateLogger<ArgumentParser>());
                string[] array = commandLineArgs.Skip(1).ToArray();
                // The 'as' cast gives null when Parse returns anything other than a ParseResult,
                // so SetLanguage can receive null as well as empty.
                text = (argumentParser.Parse(array) as ParseResult)?.GetValue();
            }
            new CommandRunner(new ConsoleDispatcher(loggerFactory.CreateLogger<ConsoleDispatcher>(), LogConfiguration.GetSettingsFolder()), loggerFactory.CreateLogger<CommandRunner>()).SetLanguage(text);
        }

        public void ConfigureStartup()
        {
            if (!contentLoaded)
            {
                contentLoaded = true;
                Startup += delegate
                {
                    WeakReferenceMessenger weakReferenceMessenger = new WeakReferenceMessenger();
                    // CreateSessionContext is handed over as a factory delegate, so each
                    // invocation builds a separate context.
                    SessionFactory sessionFactory = new SessionFactory(CreateSessionContext, loggerFactory.CreateLogger<SessionFactory>());
                    MessageDispatcher messageDispatcher = new MessageDispatcher(weakReferenceMessenger, loggerFactory);
                    Host host = new Host(sessionFactory, messageDispatcher);
                    StartupGuard startupGuard = new StartupGuard(host);
                    // If the guard cannot be acquired, the application exits with code 1 before
                    // any window is shown or the version is logged.
                    if (!startupGuard.TryAcquire(StringTable.px(103084727)))
                    {
                        Shutdown(1);
                        return;
                    }
                    Version version = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);
                    string message = string.Format(StringTable.px(103084762), version.Major, version.Minor, version.Build, version.Revision);
                    loggerFactory.CreateLogger<Bootstrapper>().LogInformation(StringTable.px(103084788), message);
                    host.ShowWindow();
                };
                Uri resourceLocator = new Uri(StringTable.px(103084837), UriKind.Relative);
                LoadComponent(this, resourceLocator);
            }
        }

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Bootstrapper bootstrapper = new Bootstrapper();
            bootstrapper.ConfigureStartup();
            bootstrapper.Run();
        }

        private SessionContext CreateSessionContext()
        {
            // Each call creates its own ConfigSource and an empty SettingsBag, so separate
            // contexts share no configuration objects.
            ConfigSource configSource = new ConfigSource(9033);
            SettingsBag discoveryConfig = new SettingsBag();
            return new SessionContext(configSource, discoveryConfig, loggerFactory.CreateLogger<SessionContext>());
        }
    }
}
