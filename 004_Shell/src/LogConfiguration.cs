using System;
using Serilog.Core;
using Serilog.Events;

/// <summary>
/// The client's log level: one switch that the file sinks follow, set from the settings file's
/// log-level value (ConfigStore reapplies it after each reload).
/// </summary>
internal static partial class LogConfiguration
{
    private static readonly LoggingLevelSwitch LevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);

    public static LoggingLevelSwitch GetLevelSwitch() => LevelSwitch;

    /// <summary>A level name (any case); anything else gives Information.</summary>
    public static LogEventLevel ParseLevel(string level)
    {
        return Enum.TryParse(level, true, out LogEventLevel parsed) && Enum.IsDefined(parsed) ? parsed : LogEventLevel.Information;
    }
}
