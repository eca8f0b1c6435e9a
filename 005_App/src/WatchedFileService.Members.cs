using Serilog.Events;

public sealed partial class WatchedFileService
{
    /// <summary>
    /// Applies the log level saved in the settings (default Information) to the shared switch.
    /// </summary>
    private void RefreshResources()
    {
        _loggingLevelSwitch ??= LoggingLevels.GetLevelSwitch();
        _loggingLevelSwitch.MinimumLevel = GetSetting("LogLevel", LogEventLevel.Information);
    }
}
