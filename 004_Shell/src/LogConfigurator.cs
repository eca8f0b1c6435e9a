using Serilog;

/// <summary>The start's ILogConfigurator: the new logger takes over Log.Logger, the old one is flushed.</summary>
internal sealed class LogConfigurator : ILogConfigurator
{
    public void Configure(LoggerConfiguration configuration)
    {
        var previous = Log.Logger;
        Log.Logger = configuration.CreateLogger();
        (previous as System.IDisposable)?.Dispose();
    }
}
