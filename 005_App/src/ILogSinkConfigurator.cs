/// <summary>
/// Changes Serilog sinks at runtime, applies settings to a LoggerConfiguration and exposes a
/// matching Microsoft logger factory.
/// </summary>
public interface ILogSinkConfigurator {
    void AddSink(Serilog.Core.ILogEventSink p0);
    void RemoveSink(Serilog.Core.ILogEventSink p0);
    void ApplyConfiguration(Serilog.LoggerConfiguration p0);

    Microsoft.Extensions.Logging.ILoggerFactory
        GetLoggerFactory();
}
