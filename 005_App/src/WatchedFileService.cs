/*
 * Watches config.xml in the given directory and ties that watcher into the settings store's
 * lifecycle hooks. The change handler is attached on initialization, resources are refreshed after
 * loading, and watcher events are paused for the duration of a save. Any reported change to the
 * file calls Start.
 */
using System;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows;
using System.Net.Sockets;

using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Serilog;
using Serilog.Core;

public sealed partial class WatchedFileService(ILogger<WatchedFileService> logger, string directory) : XmlSettingsStore(directory)
{
	private LoggingLevelSwitch _loggingLevelSwitch;
	/// <summary>
	/// The watcher is enabled as soon as it is constructed, but nothing reacts to changes until
	/// OnInitialized attaches the handler.
	/// </summary>
	private readonly FileSystemWatcher _resourcesWatcher = new FileSystemWatcher(directory, "config.xml") { EnableRaisingEvents = true };
	private readonly ILogger<WatchedFileService> _logger = logger;

    #region OnInitialized

    protected override void OnInitialized()
    {
        _resourcesWatcher.Changed += OnResourcesUpdated;
    }

    #endregion // OnInitialized

    #region OnEngineCompleted

    protected override void OnLoaded()
    {
        RefreshResources();
    }

	#endregion // OnEngineCompleted

    #region OnSaving

    protected override void OnSaving()
    {
        // Events are switched off before the store writes, so its own write to config.xml does not
        // fire OnResourcesUpdated.
        _resourcesWatcher.EnableRaisingEvents = false;
    }

    #endregion // OnSaving

    #region OnSaved

    protected override void OnSaved()
    {
        // Events are re-enabled only here, so a save that never reaches OnSaved leaves the watcher
        // paused.
        _resourcesWatcher.EnableRaisingEvents = true;
    }

    #endregion // OnSaved

    #region HandleDiscoveryError

    protected override void OnError(Exception ex)
    {
        _logger.LogError(ex, ResourceStrings.GetString(-1659882653));
    }

    #endregion // HandleDiscoveryError

    #region Watcher Event Handlers
    /// <summary>
    /// FileSystemWatcher raises this event on a thread-pool thread, and a single edit can raise it
    /// more than once.
    /// </summary>
    private void OnResourcesUpdated(object? sender, FileSystemEventArgs e)
    {
        Start();
    }

    #endregion Watcher Event Handlers
}
