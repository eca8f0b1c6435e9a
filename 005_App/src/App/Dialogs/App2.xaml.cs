/*
 * WPF application class whose constructor sets up Serilog logging to a file under the app data
 * folder and wraps it in a Microsoft.Extensions.Logging factory. It then parses the command-line
 * arguments for a session id and passes the result to a LanguageService that is backed by a
 * watched settings folder. Every service it builds gets a typed logger from that one factory.
 */
namespace App.Dialogs;

using System;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Extensions.Logging;
using Serilog;

public sealed partial class App2 : Application {
    private readonly ILoggerFactory loggerFactory;

    public App2() {
        // LogFilePath is a static field, so it is initialized before this instance constructor
        // runs.
        Log.Logger = LogConfiguration.CreateConfiguration(LogFilePath)
            .CreateLogger();

        // Log.Logger must be assigned first, because AddSerilog receives the logger instance
        // current at this call.
        loggerFactory = new LoggerFactory()
            .AddSerilog(Log.Logger);

        var args = Environment.GetCommandLineArgs();
        // option ends up as one of three values: empty when only the executable path is present
        // (args ["App.exe"] has Length 1), the session id when parsing gives a CommandResult, and
        // null otherwise.
        var option = string.Empty;
        if (args.Length > 1) {
            var docopt = new DiscoveryCommandParser(loggerFactory.CreateLogger<DiscoveryCommandParser>());

            var e = docopt.Parse([.. args.Skip(1)]);
            if (e is DiscoveryCommandParser.ParseResult.CommandResult p)
                option = p.GetSessionId();
            else
                option = null;
        }

        new LanguageService(new WatchedFileService(loggerFactory.CreateLogger<WatchedFileService>(), LogConfiguration
            .GetSettingsFolder()), loggerFactory.CreateLogger<LanguageService>()).SetLanguage(option);
    }

    public static readonly string LogFilePath =
        Path.Combine(AppDataLocator.GetAppDataPath(),
            ResourceStrings.GetString(-1659882016));

    private RelayClient CreateRelayClient() {
        var broadcaster = new UdpBroadcaster(9033, settings);
        var serializer = new PacketSerializer();
        return new RelayClient(broadcaster, serializer, loggerFactory.CreateLogger<RelayClient>());
    }
}
