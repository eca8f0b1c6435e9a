using System.IO;
using Serilog;

internal static partial class LogConfiguration
{
    /// <summary>A daily log file in the given folder, at the level the settings file sets.</summary>
    public static LoggerConfiguration ConfigureFileLogging(string folder)
    {
        return new LoggerConfiguration()
            .MinimumLevel.ControlledBy(LevelSwitch)
            .WriteTo.File(Path.Combine(folder, "client-.log"), rollingInterval: RollingInterval.Day);
    }
}
