using System;
using Serilog;
using Serilog.Core;
using Serilog.Events;

/// <summary>
/// The applet's Serilog set-up: one level switch shared by every logger, a file logger on it, and
/// the level named in the settings.
/// </summary>
internal static class LoggingFactory
{
    private static readonly LoggingLevelSwitch LevelSwitch = new LoggingLevelSwitch();

    public static LoggingLevelSwitch GetLevelSwitch() => LevelSwitch;

    /// <summary>
    /// A name that is no level (case ignored) gives Information.
    /// </summary>
    public static LogEventLevel ParseLevel(string level) =>
        Enum.TryParse(level, true, out LogEventLevel parsed) ? parsed : LogEventLevel.Information;

    public static LoggerConfiguration CreateConfiguration(string path) =>
        new LoggerConfiguration().MinimumLevel.ControlledBy(LevelSwitch).WriteTo.File(path);
}
