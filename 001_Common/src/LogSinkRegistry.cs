/*
 * Keeps a list of Serilog event sinks and rebuilds the global Log.Logger each time the list
 * changes. AddSink and RemoveSink rebuild, under one lock, a logger that writes to a captured base
 * logger plus every listed sink. ApplyTo builds the logger from a caller's configuration plus the
 * sinks. CreateLoggerFactory wraps whichever Log.Logger is current at that moment.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using Serilog;
using Serilog.Extensions.Logging;

public sealed class LogSinkRegistry : LogSinkBase
{
    readonly List<Serilog.Core.ILogEventSink> logEventSinks = [];
    readonly object logEventSinks_lock = new();
    Serilog.ILogger baseLogger; // the logger before any sink was added, so a removed sink leaves it

    public LogSinkRegistry()
    {
    }

    public void ApplyTo(Serilog.LoggerConfiguration loggerConfiguration)
    {
        lock (logEventSinks_lock)
        {
            foreach (var les in logEventSinks)
                loggerConfiguration = loggerConfiguration.WriteTo.Sink(les);
            Log.Logger = loggerConfiguration.CreateLogger();
        }
    }

    public Microsoft.Extensions.Logging.ILoggerFactory CreateLoggerFactory()
    {
        ILoggerFactory factory = new Microsoft.Extensions.Logging.LoggerFactory();
        // The factory holds this logger instance, so later rebuilds of Log.Logger are not seen
        // through it.
        factory.AddSerilog(Log.Logger);
        return factory;
    }

    public void AddSink(Serilog.Core.ILogEventSink logEventSink)
    {
        lock (logEventSinks_lock)
        {
            logEventSinks.Add(logEventSink);
            updateSink();
        }
    }

    public void RemoveSink(Serilog.Core.ILogEventSink logEventSink)
    {
        lock (logEventSinks_lock)
            if (logEventSinks.Remove(logEventSink))
                updateSink();
    }

    void updateSink()
    {
        var loggerConfiguration = new Serilog.LoggerConfiguration()
            .MinimumLevel.ControlledBy(LogEventRenderer.LogMinimumLevel);
        // The base is captured only on the first rebuild. Later rebuilds wrap that first logger
        // rather than the previous composite, so sinks are not nested or duplicated.
        loggerConfiguration = loggerConfiguration.WriteTo.Logger(baseLogger ??= Log.Logger);
        foreach(var les in logEventSinks)
            loggerConfiguration = loggerConfiguration.WriteTo.Sink(les);
        Log.Logger = loggerConfiguration.CreateLogger();
    }
}
