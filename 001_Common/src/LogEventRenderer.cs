using Serilog;
using Serilog.Core;
using Serilog.Events;

/// <summary>
/// The service's logger set-up: one level switch for every logger, and the log file.
/// </summary>
public static class LogEventRenderer
{
    public static LoggingLevelSwitch LogMinimumLevel { get; } = new LoggingLevelSwitch(LogEventLevel.Information);

    public static void SetServiceLoggerInitialization(string logFile, LoggerConfiguration loggerConfiguration)
    {
        loggerConfiguration
            .MinimumLevel.ControlledBy(LogMinimumLevel)
            .WriteTo.File(logFile, outputTemplate: "{Timestamp:o} [{Level:u3}] {SourceContext} {Message:lj}{NewLine}{Exception}");
    }
}

/// <summary>Sinks added to and removed from the running logger (LogSinkRegistry).</summary>
public interface LogSinkBase
{
    void ApplyTo(LoggerConfiguration loggerConfiguration);

    Microsoft.Extensions.Logging.ILoggerFactory CreateLoggerFactory();

    void AddSink(ILogEventSink logEventSink);

    void RemoveSink(ILogEventSink logEventSink);
}
