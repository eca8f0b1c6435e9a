using Serilog;

/// <summary>The configurator's log, written through Serilog (its file sink is set up at start).</summary>
internal static class Log
{
    public static void Info(string message) => Serilog.Log.Information(message);

    public static void Debug(string message) => Serilog.Log.Debug(message);

    public static void Error(string message) => Serilog.Log.Error(message);

    public static void LogWarn(string message) => Serilog.Log.Warning(message);

    public static void LogError(string message) => Serilog.Log.Error(message);
}
