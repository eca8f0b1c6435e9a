using Serilog;

/// <summary>Replaces the client's logger with one built from the given configuration.</summary>
internal interface ILogConfigurator
{
    void Configure(LoggerConfiguration configuration);
}
