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
/// Logging setup: of builds the file logger configuration, od names the settings folder.
/// </summary>
internal static class bo
{
    public static LoggerConfiguration of(string logFilePath) =>
        new LoggerConfiguration()
            .MinimumLevel.ControlledBy(LoggingLevels.GetLevelSwitch())
            .WriteTo.File(logFilePath);

    public static string od() => AppDataLocator.GetAppDataPath();
}
