using System.Collections.Concurrent;
using System.Threading.Tasks;

using Grpc.Core;
using Serilog;
using Serilog.Core;

/// <summary>
/// The gRPC service Program maps: each method hands its request to one handler and answers the
/// handler's result as ReplyMessage.Status.
/// </summary>
internal sealed class CacheKey : AdapterService.AdapterServiceBase
{
    private const int ServiceStartTimeout = 30000;

    // File loggers (each one a sink) added over AddLogSink, by path, so RemoveLogSink can take the same one out.
    private static readonly ConcurrentDictionary<string, Logger> fileSinks = new();

    private readonly PingHandler2 pingHandler;
    private readonly RepeatedFieldValidator xmlSettingsHandler;
    private readonly ProcessRunner processRunner;
    private readonly ServiceStarter serviceStarter;
    private readonly LogSinkBase logSinks;

    public CacheKey(PingHandler2 pingHandler, RepeatedFieldValidator xmlSettingsHandler, ProcessRunner processRunner, ServiceStarter serviceStarter, LogSinkBase logSinks)
    {
        this.pingHandler = pingHandler;
        this.xmlSettingsHandler = xmlSettingsHandler;
        this.processRunner = processRunner;
        this.serviceStarter = serviceStarter;
        this.logSinks = logSinks;
    }

    private static ReplyMessage Reply(CommandResult result) => new ReplyMessage { Status = result.Status };

    private static ReplyMessage Reply(bool success) => Reply(success ? new SuccessResult() : new ErrorResult());

    public override Task<ReplyMessage> SetInterfaceIPv4(AdapterIPv4Message request, ServerCallContext context)
    {
        return Task.Run(() => Reply(pingHandler.Handle(new ConnectionSettings(request.Name, request.Address, request.Mask, request.Dhcp))));
    }

    public override Task<ReplyMessage> SetXmlSettings(StringListMessage request, ServerCallContext context)
    {
        return Task.Run(() => Reply(xmlSettingsHandler.Validate(request)));
    }

    public override Task<ReplyMessage> RunIpconfig(EmptyMessage request, ServerCallContext context)
    {
        return Task.Run(() => Reply(processRunner.RunCommand(request)));
    }

    public override Task<ReplyMessage> StartService(StringListMessage request, ServerCallContext context)
    {
        return Task.Run(() => Reply(serviceStarter.StartAndWait(request.Value, ServiceStartTimeout)));
    }

    public override Task<ReplyMessage> AddLogSink(StringListMessage request, ServerCallContext context)
    {
        var sink = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.File(request.Value, outputTemplate: "{Timestamp:o} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger();
        if (!fileSinks.TryAdd(request.Value, sink))
        {
            sink.Dispose();
            return Task.FromResult(Reply(false));
        }
        logSinks.AddSink(sink);
        return Task.FromResult(Reply(true));
    }

    public override Task<ReplyMessage> RemoveLogSink(StringListMessage request, ServerCallContext context)
    {
        if (!fileSinks.TryRemove(request.Value, out Logger sink))
        {
            return Task.FromResult(Reply(false));
        }
        logSinks.RemoveSink(sink);
        sink.Dispose();
        return Task.FromResult(Reply(true));
    }
}
