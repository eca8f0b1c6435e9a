using Serilog;
using Serilog.Core;

/// <summary>
/// The one level switch every logger of the program follows.
/// </summary>
internal static class LoggingLevels
{
    private static readonly LoggingLevelSwitch levelSwitch = new LoggingLevelSwitch();

    public static LoggingLevelSwitch GetLevelSwitch() => levelSwitch;
}

/// <summary>
/// Logging setup: the file logger configuration and the settings folder.
/// </summary>
internal static class LogConfiguration
{
    public static LoggerConfiguration CreateConfiguration(string logFilePath) =>
        new LoggerConfiguration()
            .MinimumLevel.ControlledBy(LoggingLevels.GetLevelSwitch())
            .WriteTo.File(logFilePath);

    public static string GetSettingsFolder() => AppDataLocator.GetAppDataPath();
}
