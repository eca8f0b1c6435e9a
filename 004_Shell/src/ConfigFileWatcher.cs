/*
 * Extends XmlConfigStore with a FileSystemWatcher whose Changed events call Reset, switches that
 * watcher off while saving and back on through EnableAutomaticEventRising, and logs errors
 * reported by the base store.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using Serilog.Core;

public sealed partial class ConfigFileWatcher(LoggingLevelSwitch loggingLevelSwitch) : XmlConfigStore
{
    private LoggingLevelSwitch loggingLevelSwitch = loggingLevelSwitch;
    private readonly FileSystemWatcher logDirectoryWatcher = CreateLogDirectoryWatcher();
    private readonly ILogger<ConfigFileWatcher> logger = AppLogging.Factory.CreateLogger<ConfigFileWatcher>();

    protected override void OnInitialized() => logDirectoryWatcher.Changed += OnChanged;

    protected override void OnLoaded() => UpdateLoggingLevelFromFileContentsAsync();

    /// <summary>
    /// Turning events off here keeps the store's own write from raising Changed and calling Reset.
    /// </summary>
    protected override void OnSaving() => logDirectoryWatcher.EnableRaisingEvents = false;

    protected override void EnableAutomaticEventRising() => logDirectoryWatcher.EnableRaisingEvents = true;

    protected override void OnError(Exception e) => logger.LogError(e, Strings.OpenLogFileWatcherFailed);

    private void OnChanged(object sender, FileSystemEventArgs e)
    {
        Reset();
    }
}
