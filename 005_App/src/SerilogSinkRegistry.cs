/*
 * Keeps a list of Serilog sinks and rebuilds the global Log.Logger whenever a sink is added or
 * removed, so new sinks take effect at runtime. All list changes and rebuilds happen under one
 * lock.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Core;

public sealed class SerilogSinkRegistry : ILogSinkConfigurator
{
    private readonly List<ILogEventSink> sinks = new List<ILogEventSink>();
    private readonly object syncRoot = new object();
    private Serilog.ILogger baseLogger;
    /// <summary>
    /// The logger this registry last assigned to Log.Logger, used to detect when something else has
    /// replaced it.
    /// </summary>
    private Serilog.ILogger builtLogger;

    /// <summary>
    /// Does not record builtLogger, so the next rebuild takes this logger as its new base.
    /// </summary>
    public void ApplyConfiguration(LoggerConfiguration configuration) {
        lock(syncRoot) {
            foreach(ILogEventSink sink in sinks) {
                configuration = configuration.WriteTo.Sink(sink);
            }
            Log.Logger = configuration.CreateLogger();
        }
    }

    public ILoggerFactory GetLoggerFactory()
        => new LoggerFactory()
            .AddSerilog(Log.Logger);

    public void AddSink(ILogEventSink sink) {
        lock(syncRoot) {
            sinks.Add(sink);
            RebuildLogger();
        }
    }

    public void RemoveSink(ILogEventSink sink) {
        lock(syncRoot) {
            // Rebuild only when the sink was actually present.
            if(sinks.Remove(sink)) {
                RebuildLogger();
            }
        }
    }

    /// <summary>
    /// Callers hold syncRoot. The new logger wraps the logger that was current before this registry
    /// last built one, and adds each registered sink, with the level taken from the shared switch.
    /// </summary>
    private void RebuildLogger() {
        // Reuse the old base while Log.Logger is still the one built here; wrapping builtLogger
        // would send events through the sinks twice.
        if(baseLogger == null || !ReferenceEquals(Log.Logger, builtLogger)) {
            baseLogger = Log.Logger;
        }
        LoggerConfiguration configuration = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(LoggingLevels.GetLevelSwitch())
            .WriteTo.Logger(baseLogger);
        foreach(ILogEventSink sink in sinks) {
            configuration = configuration.WriteTo.Sink(sink);
        }
        Log.Logger = configuration.CreateLogger();
        builtLogger = Log.Logger;
    }
}
