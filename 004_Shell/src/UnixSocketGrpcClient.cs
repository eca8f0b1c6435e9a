using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;

/// <summary>
/// DeviceService's backend as a gRPC client of the helper service (001_Common) over its Unix
/// socket. The service serves setting an adapter's IPv4 (SetInterfaceIPv4); the calls it does not
/// serve answer false.
/// </summary>
internal class UnixSocketGrpcClient : ClientBase3
{
    private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(60);
    private readonly string endpoint;
    private readonly GrpcChannel channel;
    private readonly CallInvoker invoker;
    protected readonly ILogger logger;

    public UnixSocketGrpcClient(string endpoint, ILogger<UnixSocketGrpcClient> logger)
    {
        this.endpoint = endpoint;
        this.logger = logger;
        channel = GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions
        {
            HttpHandler = new SocketsHttpHandler
            {
                ConnectCallback = async (context, cancel) =>
                {
                    var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                    await socket.ConnectAsync(new UnixDomainSocketEndPoint(endpoint), cancel);
                    return new NetworkStream(socket, true);
                },
            },
        });
        invoker = channel.CreateCallInvoker();
    }

    /// <summary>True when the helper service accepts a connection on its socket.</summary>
    public override bool Initialize()
    {
        try
        {
            using var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            socket.Connect(new UnixDomainSocketEndPoint(endpoint));
            return true;
        }
        catch (SocketException exception)
        {
            logger.LogError(exception, "The helper service does not answer on {Endpoint}", endpoint);
            return false;
        }
    }

    public override bool SetPort(string adapterName, bool dhcp, string address, string mask)
    {
        var request = new AdapterIPv4Message { Name = adapterName, Dhcp = dhcp, Address = address ?? string.Empty, Mask = mask ?? string.Empty };
        ReplyMessage reply = invoker.BlockingUnaryCall(AdapterService.__Method_SetInterfaceIPv4, null, new CallOptions(deadline: DateTime.UtcNow.Add(CallTimeout)), request);
        return reply.Status == ReplyMessage.Types.Status.Success;
    }

    public override bool Select(string adapterName) => NotServed(nameof(Select));

    public override bool Apply(string adapterName, List<string> addresses, List<string> masks) => NotServed(nameof(Apply));

    public override bool Enable(string adapterName) => NotServed(nameof(Enable));

    public override bool Disable(string adapterName) => NotServed(nameof(Disable));

    public override bool SendToDevices(string adapterName, List<LabeledStrings> routes) => NotServed(nameof(SendToDevices));

    public override bool SendToDevicesConverted(string adapterName, List<LabeledStrings> routes) => NotServed(nameof(SendToDevicesConverted));

    public override bool Reset() => NotServed(nameof(Reset));

    public override bool Stop() => NotServed(nameof(Stop));

    private bool NotServed(string call)
    {
        logger.LogWarning("The helper service does not serve {Call}", call);
        return false;
    }
}
