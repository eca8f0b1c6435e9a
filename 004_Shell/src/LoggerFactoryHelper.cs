/// <summary>
/// Builds a UnixSocketGrpcClient for the given endpoint and gives it a logger that the factory
/// creates for that client type.
/// </summary>
internal sealed class LoggerFactoryHelper
{
    public static ClientBase3 CreateContextLogger(string endpoint, global::Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
    {
        return new UnixSocketGrpcClient(endpoint, global::Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<UnixSocketGrpcClient>(loggerFactory));
    }
}
