using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Grpc.Core;
using Grpc.Net.Client;
using Xunit;

namespace Program.Tests;

/// <summary>
/// Starts 001_Common's Program.Main once, in this process, with its data folder in a temp folder
/// (--ProgramData) and the netsh / powershell.exe / ipconfig stand-ins of stubs/ first on PATH,
/// and talks to it as a client does: gRPC over its Unix socket.
/// </summary>
public sealed class CommonServiceFixture
{
    public string Root { get; }
    public string NetshState { get; }
    public string SocketPath { get; }
    public CallInvoker Client { get; }

    public CommonServiceFixture()
    {
        Root = Path.Combine(Path.GetTempPath(), "h001-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        NetshState = Path.Combine(Root, "netsh");
        Environment.SetEnvironmentVariable("NETSH_STATE_DIR", NetshState);
        string stubs = Path.Combine(FindRepoRoot(), "stubs");
        Environment.SetEnvironmentVariable("PATH", string.Join(Path.PathSeparator, new[] { "netsh", "powershell", "ipconfig" }.Select(s => Path.Combine(stubs, s))) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

        MethodInfo main = typeof(CacheKey).Assembly.GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        new Thread(() => main.Invoke(null, new object[] { new[] { "--ProgramData=" + Root } })) { IsBackground = true }.Start();

        SocketPath = Path.Combine(Root, BrandingResources.AppResources.RelativeApplicationDataPath, "Service", "Services.Tools", "service.sock");
        var channel = GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions
        {
            HttpHandler = new SocketsHttpHandler
            {
                ConnectCallback = async (context, cancel) =>
                {
                    var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                    await socket.ConnectAsync(new UnixDomainSocketEndPoint(SocketPath), cancel);
                    return new NetworkStream(socket, true);
                },
            },
        });
        Client = channel.CreateCallInvoker();
        for (int i = 0; i < 300 && !File.Exists(SocketPath); i++)
        {
            Thread.Sleep(100);
        }
    }

    public ReplyMessage.Types.Status Call<TRequest>(Method<TRequest, ReplyMessage> method, TRequest request) where TRequest : class
        => Client.BlockingUnaryCall(method, null, new CallOptions(deadline: DateTime.UtcNow.AddSeconds(90)), request).Status;

    public string ReadShared(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(stream).ReadToEnd();
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }
}

public class CommonServiceTests : IClassFixture<CommonServiceFixture>
{
    private readonly CommonServiceFixture service;

    public CommonServiceTests(CommonServiceFixture service)
    {
        this.service = service;
    }

    private string DataFolder => Path.Combine(service.Root, BrandingResources.AppResources.RelativeApplicationDataPath, "TargetSetup", "ZensatiaQuasavikRpaApp" + BrandingResources.AppResources.ServiceName);

    [Fact]
    public void ServiceListensOnItsSocketAndLogsToItsFile()
    {
        Assert.True(File.Exists(service.SocketPath));
        string log = Path.Combine(DataFolder, "Logs", "Service.log");
        for (int i = 0; i < 50 && !(File.Exists(log) && service.ReadShared(log).Contains("Service started")); i++)
        {
            Thread.Sleep(100);
        }
        Assert.Contains("Service started, listening on " + service.SocketPath, service.ReadShared(log));
    }

    [Fact]
    public void XmlSettingsAreWrittenIntoTheNamedFile()
    {
        var request = new StringListMessage { Value = "settings.xml" };
        request.Names.Add(new[] { "8080", "de" });
        request.Labels.Add(new[] { "ProxyPort", "Language" });

        Assert.Equal(ReplyMessage.Types.Status.Success, service.Call(AdapterService.__Method_SetXmlSettings, request));

        var document = System.Xml.Linq.XDocument.Load(Path.Combine(DataFolder, "settings.xml"));
        Assert.Equal("8080", document.Root.Element("ProxyPort").Value);
        Assert.Equal("de", document.Root.Element("Language").Value);
    }

    [Fact]
    public void XmlSettingsStopAtTheFirstSettingThatCannotBeWritten()
    {
        // A setting type that is no XML name fails in HostList: an error reply, and the next
        // setting is not written (the file is never created).
        var request = new StringListMessage { Value = "stops.xml" };
        request.Names.Add(new[] { "1", "2" });
        request.Labels.Add(new[] { "not a name", "Good" });

        Assert.Equal(ReplyMessage.Types.Status.Error, service.Call(AdapterService.__Method_SetXmlSettings, request));
        Assert.False(File.Exists(Path.Combine(DataFolder, "stops.xml")));
    }

    [Fact]
    public void StaticIPv4IsHandedToNetshThroughPowershell()
    {
        var request = new AdapterIPv4Message { Name = "lo", Address = "10.1.2.3", Mask = "255.0.0.0" };

        Assert.Equal(ReplyMessage.Types.Status.Success, service.Call(AdapterService.__Method_SetInterfaceIPv4, request));
        Assert.Equal("static 10.1.2.3 255.0.0.0", File.ReadAllText(Path.Combine(service.NetshState, "lo")).Trim());
    }

    [Fact]
    public void AdapterThatIsNotListedIsRefused()
    {
        var request = new AdapterIPv4Message { Name = "h001-no-adapter", Address = "10.1.2.3", Mask = "255.0.0.0" };

        Assert.Equal(ReplyMessage.Types.Status.Error, service.Call(AdapterService.__Method_SetInterfaceIPv4, request));
        Assert.False(File.Exists(Path.Combine(service.NetshState, "h001-no-adapter")));
    }

    [Fact]
    public void AddressThatIsNotIPv4IsRefused()
    {
        var request = new AdapterIPv4Message { Name = "lo", Address = "::1", Mask = "255.0.0.0" };

        Assert.Equal(ReplyMessage.Types.Status.Error, service.Call(AdapterService.__Method_SetInterfaceIPv4, request));
    }

    [Fact]
    public void IpconfigRuns()
    {
        Assert.Equal(ReplyMessage.Types.Status.Success, service.Call(AdapterService.__Method_RunIpconfig, new EmptyMessage()));
    }

    [Fact]
    public void LogSinksAreAddedAndRemovedWhileRunning()
    {
        string first = Path.Combine(service.Root, "first.log");
        string second = Path.Combine(service.Root, "second.log");
        StringListMessage Value(string value) => new StringListMessage { Value = value };

        Assert.Equal(ReplyMessage.Types.Status.Success, service.Call(AdapterService.__Method_AddLogSink, Value(first)));
        Assert.Equal(ReplyMessage.Types.Status.Success, service.Call(AdapterService.__Method_AddLogSink, Value(second)));
        // No Windows service manager here: the start fails and ServiceStarter logs it.
        Assert.Equal(ReplyMessage.Types.Status.Error, service.Call(AdapterService.__Method_StartService, Value("h001-one")));
        Assert.Equal(ReplyMessage.Types.Status.Success, service.Call(AdapterService.__Method_RemoveLogSink, Value(first)));
        service.Call(AdapterService.__Method_StartService, Value("h001-two"));
        Assert.Equal(ReplyMessage.Types.Status.Success, service.Call(AdapterService.__Method_RemoveLogSink, Value(second)));

        string[] firstLines = File.ReadAllLines(first);
        Assert.Single(firstLines, line => line.Contains("Could not stopNstart and wait for service h001-one"));
        Assert.DoesNotContain(firstLines, line => line.Contains("h001-two"));
        Assert.Single(File.ReadAllLines(second), line => line.Contains("service h001-two"));
    }
}
