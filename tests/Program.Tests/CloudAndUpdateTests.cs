extern alias RemoteShell;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Xunit;
using CloudStandIn;
using ComponentUpdate = RemoteShell::Tools.ProductUpdate.ComponentUpdate;
using ConfigFactory = RemoteShell::ConfigFactory;
using ConnectionError = RemoteShell::ConnectionError;
using ConnectionManager = RemoteShell::ConnectionManager;
using DeviceRecord = RemoteShell::DeviceRecord;
using DeviceInfo = RemoteShell::Tools.DeviceInfo;
using AppBootstrapper = RemoteShell::Shell.AppBootstrapper;
using NameValuePair = RemoteShell::NameValuePair;
using SendOptions = RemoteShell::SendOptions;
using FrameData = RemoteShell::FrameData;
using HandlerResult = RemoteShell::HandlerResult;
using IFileTransferService = RemoteShell::IFileTransferService;
using LoginResponseCode = RemoteShell::LoginResponseCode;
using RemoteDevice = RemoteDeviceStandIn.RemoteDevice;
using RemoteDeviceSession = RemoteShell::RemoteDeviceSession;
using ComponentUpdateInfo = RemoteShell::ComponentUpdateInfo;
using DefaultConnectionSettings = RemoteShell::DefaultConnectionSettings;
using DownloadResult = RemoteShell::DownloadResult;
using FileDownloader = RemoteShell::FileDownloader;
using HttpToolClient = RemoteShell::HttpToolClient;
using IDeviceCatalog = RemoteShell::IDeviceCatalog;
using InstallAction = RemoteShell::InstallAction;
using UpdateChecker = RemoteShell::UpdateChecker;
using UpdateChoice = RemoteShell::MessageBoxHelper.UpdateChoice;
using UpdateDialogBuilder = RemoteShell::UpdateDialogBuilder;
using UpdatePrompt = RemoteShell::UpdatePrompt;
using ServiceBase = RemoteShell::ServiceBase;
using ServiceHolder = RemoteShell::ServiceHolder;
using ValuePair = RemoteShell::ValuePair;
using IDeviceRecord = RemoteShell::IDeviceRecord;
using AudioCallTimeout = RemoteShell::AudioCallTimeout;
using ChannelEvent = RemoteShell::ChannelEvent;
using ClientOptions2 = RemoteShell::ClientOptions2;
using IDocumentHost = RemoteShell::IDocumentHost;
using RemoteAudioCall = RemoteShell::Tools.DeviceConnection.WebRtc.RemoteAudioCall;
using TextValue = RemoteShell::TextValue;
using LaunchActionFactory = RemoteShell::LaunchActionFactory;
using StartOptions = RemoteShell::StartOptions;
using LicenseType = RemoteShell::Devices.LicenseType;
using SubdeviceServiceViewModel = RemoteShell::SubdeviceServiceViewModel;
using VncLaunchAction = RemoteShell::VncLaunchAction;
using WebSocketServer = RemoteShell::WebSocketServer;
using ZENSATIAVersion = ZENSATIA.Common.ZENSATIAVersion;

namespace Program.Tests;

// 004_Shell: VNC bridge, update check and download, cloud connection.
public class CloudAndUpdateTests
{
    [Fact]
    public void TheUserComesFromTheManagementApiThroughTheNativeHttpCall()
    {
        UseTempSettingsFolder();
        using var api = new ManagementApi();
        api.Clients["client-7"] = true;
        api.Users["target-1"] = new StandInUser { Username = "operator", Email = "op@example.invalid" };

        var holder = new ServiceHolder(new HttpToolClient(api.Url, "client-7", new DefaultConnectionSettings()));
        var user = holder.GetUser("target-1");

        Assert.Equal("operator", user.Username);
        Assert.Equal(api.Users["target-1"].Id, user.Id);
        // Unknown user, unknown client: no user (the caller retries, then reports it).
        Assert.Null(holder.GetUser("nobody"));
        Assert.Null(new ServiceHolder(new HttpToolClient(api.Url, "stranger", new DefaultConnectionSettings())).GetUser("target-1"));
    }

    [Fact]
    public void TheCloudSessionIsMadeThroughTheRelayAndItsFilesAndChatAnswer()
    {
        string folder = Directory.CreateTempSubdirectory("cloud-device").FullName;
        File.WriteAllText(Path.Combine(folder, "note.txt"), "12345");
        using var device = new RemoteDevice("device-secret", folder, 0).Start();
        using var relay = new Relay();
        relay.Targets["target-1"] = new RelayTarget("127.0.0.1", device.Port, "device-secret");
        var login = Guid.NewGuid();
        relay.Logins[login] = "target-1";

        // The sessions' options as the start makes them; the cloud window gives them the API.
        using var api = new ManagementApi();
        api.Clients["client-7"] = true;
        ClientOptions2 options = AppBootstrapper.CreateClientOptions(Directory.CreateTempSubdirectory("no-helper").FullName, "lo");
        options.Initialize(string.Empty);
        options.ManagementApi = new HttpToolClient(api.Url, "client-7", new DefaultConnectionSettings());

        // The relay's certificate is self-signed: the window is asked, accepts, and the link is
        // made again; the login request goes out once the link is up.
        var window = new Window(login, HandlerResult.AcceptCertificate, options);
        ConnectionManager manager = ConfigFactory.CreateConfig(window, "127.0.0.1:" + relay.Port, new DefaultConnectionSettings(), false, null);
        window.Manager = manager;
        manager.Connect("target-1", true);

        RemoteDeviceSession session = window.Accepted.Task.Wait(TimeSpan.FromSeconds(20)) ? window.Accepted.Task.Result : throw new TimeoutException(string.Join(", ", window.Calls));
        Assert.Equal(new[] { "certificate VerifyCertificateChainFailed", "certificate VerifyCertificateChainFailed", "login request", "code Accepted" }, window.Calls);
        // The record is what the device answered at its login; the relay's link is the session's.
        Assert.Equal((device.Name, login, "127.0.0.1"), (session.DeviceName, new Guid(session.DeviceID), session.PrivateBridgeIP));
        StandInSessionKit.Until(() => session.IsDeviceConnected && session.IsP2PConnected);
        Assert.True(manager.IsConnected);

        // Connected, the session lists the device's folder; a chat line is answered.
        StandInSessionKit.Until(() => session.FolderItems.Any(f => f.Name == "note.txt"));
        var chat = new TaskCompletionSource<(string, string)>();
        session.UIFeatures.ChatMessageReceived += (who, text) => chat.TrySetResult((who, text));
        session.Send(ChannelEvent.ChatMessage, new NameValuePair { Value = "hello through the relay" }, SendOptions.None);
        Assert.True(chat.Task.Wait(TimeSpan.FromSeconds(15)));
        Assert.Equal((device.Name, "hello through the relay"), chat.Task.Result);
        manager.RemoveAllDevices();

        // A login id the relay did not issue is refused, and no session is asked for.
        var stranger = new Window(Guid.NewGuid(), HandlerResult.AcceptCertificate);
        stranger.Manager = ConfigFactory.CreateConfig(stranger, "127.0.0.1:" + relay.Port, new DefaultConnectionSettings(), false, null);
        stranger.Manager.Connect("target-1", true);
        Assert.True(SpinWait.SpinUntil(() => stranger.Calls.Contains("code RefusedInvalidLogin"), TimeSpan.FromSeconds(20)));
        Assert.False(stranger.Accepted.Task.IsCompleted);

        // A rejected certificate: no link, no login request.
        var wary = new Window(login, HandlerResult.RejectCertificate);
        wary.Manager = ConfigFactory.CreateConfig(wary, "127.0.0.1:" + relay.Port, new DefaultConnectionSettings(), false, null);
        wary.Manager.Connect("target-1", true);
        Assert.True(SpinWait.SpinUntil(() => wary.Calls.Count > 0, TimeSpan.FromSeconds(20)));
        Thread.Sleep(200);
        Assert.Equal(new[] { "certificate VerifyCertificateChainFailed" }, wary.Calls);
        Assert.False(wary.Manager.IsConnected);
    }

    /// <summary>The window's side of a cloud connection, as DeviceConnectionViewModel does it.</summary>
    private sealed class Window(Guid login, HandlerResult answer, ClientOptions2 options = null!, IDocumentHost? host = null) : IFileTransferService
    {
        private bool accepted;

        public ConnectionManager Manager = null!;

        public ConcurrentQueue<string> Calls { get; } = new();

        public TaskCompletionSource<RemoteDeviceSession> Accepted { get; } = new();

        public HandlerResult CreateTransfer(ConnectionError error)
        {
            Calls.Enqueue("certificate " + error);
            if (error == ConnectionError.None || accepted)
                return HandlerResult.Ignore;

            Manager.Disconnect(Manager.IsLastConnectionInteractive);
            accepted = answer == HandlerResult.AcceptCertificate;
            return answer;
        }

        public void PauseTransfer()
        {
            Calls.Enqueue("login request");
            Manager.SendLoginRequest(login.ToByteArray(), null, null, true);
        }

        public void RetryTransfer(LoginResponseCode code, int attempts) => Calls.Enqueue("code " + code);

        // The device and its session from the relay's record (the view model does this on its
        // WPF dispatcher, and is the session's document host).
        public RemoteDeviceSession ResolveTransfer(DeviceRecord record)
        {
            var info = new DeviceInfo(Manager, options.GetPreferences());
            info.UpdateFrom(record);
            info.IsOnline = true;
            var session = new RemoteDeviceSession(info, Manager, host ?? DispatchProxy.Create<IDocumentHost, NoHost>(), record.ConnectionId, options);
            Accepted.TrySetResult(session);
            return session;
        }

        public void ValidateTransfer(DeviceRecord record) => Calls.Enqueue("refused " + record.Result);

        public void UpdateTransfer(RemoteDeviceSession deviceSession) => Calls.Enqueue("rejected");

        public void StartTransfer(string value) { }

        public void CancelTransfer() { }

        public void EnqueueTransfer(FrameData frame) { }

        public void RemoveTransfer(RemoteDeviceSession deviceSession) { }
    }

    [Fact]
    public async Task TheAudioCallGetsItsIceServersFromTheManagementApi()
    {
        UseTempSettingsFolder();
        using var api = new ManagementApi();
        api.Clients["client-7"] = true;
        api.IceServers.Enqueue(new StandInIceServer { Url = "stun:127.0.0.1:3478" });
        api.IceServers.Enqueue(new StandInIceServer { Url = "turn:127.0.0.1:3478", Username = "u1", Credential = "p1" });

        var selection = await new ServiceBase(new HttpToolClient(api.Url, "client-7", new DefaultConnectionSettings())).GetIceServersAsync();

        Assert.Equal(new[] { "stun:127.0.0.1:3478", "turn:127.0.0.1:3478" }, selection.GetFiles().Select(s => s.GetServerAddress()));
        Assert.False(selection.GetFiles()[0].HasUserName());
        Assert.Equal(("u1", "p1"), (selection.GetFiles()[1].Username, selection.GetFiles()[1].Password));
    }

    [Fact]
    public async Task TheAudioCallSignalsOverTheSessionAndKeepsTheChosenDevices()
    {
        var store = StandInSessionKit.Store();
        using var api = new ManagementApi();
        api.Clients["client-7"] = true;
        api.IceServers.Enqueue(new StandInIceServer { Url = "stun:127.0.0.1:3478" });
        using var device = new RemoteDevice("audio-secret", Directory.CreateTempSubdirectory("audio-device").FullName, 0).Start();
        // The device's side of the call: it takes the offer and answers it.
        var offers = new BlockingCollection<AudioCallTimeout.Offer>();
        device.On(ChannelEvent.AudioCallOffer, (link, message) =>
        {
            offers.Add(message.Read<AudioCallTimeout.Offer>());
            link.Send(ChannelEvent.AudioCallAnswer, new AudioCallTimeout.Offer { Sdp = "v=0 answer" });
        });

        // A LAN session whose client knows the management API: its features get an audio call.
        ClientOptions2 options = null!;
        using var session = await StandInSessionKit.OpenSessionAsync(device.Port, "audio-secret", DispatchProxy.Create<IDocumentHost, NoHost>(), () =>
        {
            options = StandInSessionKit.Options();
            options.ManagementApi = new HttpToolClient(api.Url, "client-7", new DefaultConnectionSettings());
            return options;
        });
        RemoteAudioCall call = session.RemoteFeatures.RemoteAudioCall;
        Assert.NotNull(call);

        // The page's offer goes over the session with the API's ICE servers; the answer comes back.
        var signalling = new AudioCallTimeout(session, call);
        var answers = new BlockingCollection<string>();
        signalling.AddNotified(answer => answers.Add(answer.Text));
        await signalling.SendOfferAsync(new TextValue("v=0 offer"), await new ServiceBase(options.ManagementApi).GetIceServersAsync());
        Assert.True(offers.TryTake(out var offer, TimeSpan.FromSeconds(10)));
        Assert.Equal(("v=0 offer", "stun:127.0.0.1:3478"), (offer.Sdp, offer.IceServers.Single().Address));
        Assert.True(answers.TryTake(out var sdp, TimeSpan.FromSeconds(10)));
        Assert.Equal("v=0 answer", sdp);

        // The chosen devices are kept in the settings store for the next call.
        call.SaveSelectedInputDevice("Mic A");
        call.SaveSelectedOutputDevice("Speaker B");
        Assert.True(SpinWait.SpinUntil(() => store.GetString("OutputAudioDevice", "") == "Speaker B" && store.GetString("InputAudioDevice", "") == "Mic A", TimeSpan.FromSeconds(10)));
        var next = new RemoteAudioCall(session, new ServiceBase(options.ManagementApi));
        Assert.Equal(("Mic A", "Speaker B"), (next.SelectedInputDeviceLabel, next.SelectedOutputDeviceLabel));
    }

    // ConfigStore (read for the proxy) is a singleton under XDG_DATA_HOME: a temp folder.
    private static void UseTempSettingsFolder() => StandInSessionKit.Store();

    [Fact]
    public async Task TheStartsProSessionGuidLaunchesTheSubdevicesVncServiceOverTheBridge()
    {
        // The sub-device's VNC server: a TCP echo on this machine.
        var echo = new TcpListener(IPAddress.Loopback, 0);
        echo.Start();
        _ = Task.Run(async () =>
        {
            using var client = await echo.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var buffer = new byte[4096];
            int read;
            while ((read = await stream.ReadAsync(buffer)) > 0)
                await stream.WriteAsync(buffer.AsMemory(0, read));
        });
        using var device = new RemoteDevice("vnc-secret", Directory.CreateTempSubdirectory("vnc-device").FullName, 0).Start();
        using var relay = new Relay();
        // A Pro device: only a Pro session takes the start's --proSessionGuid.
        relay.Targets["target-1"] = new RelayTarget("127.0.0.1", device.Port, "vnc-secret", LicenseType.Pro);
        var login = Guid.NewGuid();
        relay.Logins[login] = "target-1";
        // The API's record of the device (the relay names it by the login id it issued): one
        // sub-device whose VNC service is the echo.
        using var api = new ManagementApi();
        api.Clients["client-7"] = true;
        var registered = new StandInDevice { Name = "gateway", VncHost = "127.0.0.1", VncPort = ((IPEndPoint)echo.LocalEndpoint).Port };
        api.Devices[login] = registered;

        // The start's cloud command line; the connecting window's options know the API.
        StartOptions start = StartOptions.Parse(new[] { "--configName", "127.0.0.1:" + relay.Port, "--apiAddress", api.Url + "api", "--accountGuid", Guid.NewGuid().ToString(),
            "--targetId", "target-1", "--loginGuid", login.ToString(), "--proSessionGuid", registered.VncServiceId.ToString(), "--clientId", "client-7" });
        ClientOptions2 options = AppBootstrapper.CreateClientOptions(Directory.CreateTempSubdirectory("no-helper").FullName, "lo");
        options.Initialize(start.OptionsValue);
        options.ManagementApi = new HttpToolClient(start.ApiAddress, start.ClientId, new DefaultConnectionSettings());
        var host = DispatchProxy.Create<IDocumentHost, ProSessionHost>();
        ((ProSessionHost)(object)host).ProSessionGuid = start.ProSessionGuid;
        var window = new Window(start.LoginGuid, HandlerResult.AcceptCertificate, options, host);
        window.Manager = ConfigFactory.CreateConfig(window, start.ConfigName, new DefaultConnectionSettings(), false, options);
        window.Manager.Connect(start.TargetId, start.IsInteractive);
        RemoteDeviceSession session = window.Accepted.Task.Wait(TimeSpan.FromSeconds(20)) ? window.Accepted.Task.Result : throw new TimeoutException(string.Join(", ", window.Calls));

        // The sub-device tab's view model selects the start's service; its launch bridges to the echo.
        var subdevices = new SubdeviceServiceViewModel(session);
        Assert.True(subdevices.SelectDefaultService());
        var bridge = ((VncLaunchAction)LaunchActionFactory.CreateAction(subdevices.SelectedService, subdevices.SelectedSubdevice)).StartBridge();
        try
        {
            using var socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri($"ws://localhost:{bridge.Port}/"), CancellationToken.None);
            byte[] sent = { 1, 2, 3, 250, 0, 42 };
            await socket.SendAsync(sent, WebSocketMessageType.Binary, true, CancellationToken.None);

            var received = new List<byte>();
            var buffer = new byte[1024];
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            while (received.Count < sent.Length)
            {
                var result = await socket.ReceiveAsync(buffer, timeout.Token);
                received.AddRange(buffer[..result.Count]);
            }

            Assert.Equal(sent, received.ToArray());
        }
        finally
        {
            bridge.Stop();
            echo.Stop();
            window.Manager.RemoveAllDevices();
        }
    }

    // The VNC bridge as StartBridge runs it: a bad upgrade request leaves it accepting, a page of
    // another site is refused, and the service closing its end closes the viewer's websocket.
    [Fact]
    public async Task TheVncBridgeOutlivesABadUpgradeAndClosesWhenTheServiceCloses()
    {
        var service = new TcpListener(IPAddress.Loopback, 0);
        service.Start();
        _ = Task.Run(async () => (await service.AcceptTcpClientAsync()).Close());
        var bridge = new WebSocketServer("127.0.0.1", ((IPEndPoint)service.LocalEndpoint).Port);
        _ = bridge.RunAsync();
        using var bad = new TcpClient("localhost", bridge.Port);
        try
        {
            // An upgrade request without the websocket key and version.
            await bad.GetStream().WriteAsync(System.Text.Encoding.ASCII.GetBytes($"GET / HTTP/1.1\r\nHost: localhost:{bridge.Port}\r\nConnection: Upgrade\r\nUpgrade: websocket\r\n\r\n"));
            await Task.Delay(500);

            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // A page of another site is refused; the viewer's own page is let through.
            using var foreign = new ClientWebSocket();
            foreign.Options.SetRequestHeader("Origin", "http://other.example");
            await Assert.ThrowsAsync<WebSocketException>(() => foreign.ConnectAsync(new Uri($"ws://localhost:{bridge.Port}/"), timeout.Token));
            using var socket = new ClientWebSocket();
            socket.Options.SetRequestHeader("Origin", $"http://vnc.example:{bridge.Port}");
            await socket.ConnectAsync(new Uri($"ws://localhost:{bridge.Port}/"), timeout.Token);
            var result = await socket.ReceiveAsync(new byte[16], timeout.Token);
            Assert.Equal(WebSocketMessageType.Close, result.MessageType);
        }
        finally
        {
            bridge.Stop();
            service.Stop();
        }
    }

    // The view model's Open (DeviceConnectionViewModel.Open): a Pro session takes the start's
    // --proSessionGuid.
    public class ProSessionHost : DispatchProxy
    {
        internal Guid? ProSessionGuid;

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (method!.Name == "Open" && args![0] is RemoteDeviceSession { IsPro: true } session && ProSessionGuid.HasValue)
                session.sessionGuid = ProSessionGuid.Value;
            return method.ReturnType == typeof(bool) ? false : null;
        }
    }

    [Fact]
    public async Task FileDownloaderWritesTheServedFileWithProgressAndThrowsForAMissingFile()
    {
        byte[] content = new byte[50_000];
        new Random(7).NextBytes(content);
        using var server = new FileServer(content);
        string target = Path.Combine(Path.GetTempPath(), "h012-" + Guid.NewGuid() + ".zip");
        var progress = new List<int>();
        try
        {
            using var downloader = new FileDownloader();
            DownloadResult result = await downloader.DownloadAsync(new ValuePair(server.Url + "DownloadTools.zip", target), p => progress.Add(p.GetValue()), CancellationToken.None);

            Assert.Equal(DownloadResult.Done, result);
            Assert.Equal(content, File.ReadAllBytes(target));
            Assert.Equal(100, progress[^1]);
            Assert.True(progress.Count > 1);

            // A missing file: the status error reaches the caller (UpdateDownloadWindow), whose
            // result then stays at its default, Failed.
            await Assert.ThrowsAsync<HttpRequestException>(() => downloader.DownloadAsync(new ValuePair(server.Url + "missing.zip", target), _ => { }, CancellationToken.None));
            Assert.Equal(DownloadResult.Failed, default(DownloadResult));
        }
        finally
        {
            File.Delete(target);
        }
    }

    [Fact]
    public async Task FileDownloaderWritesAFileServedWithoutContentLength()
    {
        byte[] content = new byte[20_000];
        new Random(8).NextBytes(content);
        using var server = new FileServer(content, chunked: true);
        string target = Path.Combine(Path.GetTempPath(), "h012-" + Guid.NewGuid() + ".zip");
        try
        {
            using var downloader = new FileDownloader();
            DownloadResult result = await downloader.DownloadAsync(new ValuePair(server.Url + "DownloadTools.zip", target), _ => { }, CancellationToken.None);

            Assert.Equal(DownloadResult.Done, result);
            Assert.Equal(content, File.ReadAllBytes(target));
        }
        finally
        {
            File.Delete(target);
        }
    }

    [Fact]
    public void EvaluateOutcomesFollowTheChoiceAndTheCallersMapThem()
    {
        var checker = new UpdateChecker();
        ComponentUpdateInfo Info(string? url) => new(new ComponentUpdate { URL = url, Version = new ZENSATIAVersion(2, 0, 0, 0) }, new ZENSATIAVersion(1, 0, 0, 0));

        Assert.Equal(UpdateChecker.UpdateOutcome.Cancelled, checker.Evaluate(new Catalog(UpdateChoice.Cancel), Info("http://127.0.0.1/setup")));
        Assert.Equal(UpdateChecker.UpdateOutcome.Postponed, checker.Evaluate(new Catalog(UpdateChoice.Continue), Info("http://127.0.0.1/setup")));
        // Update chosen, but the address is no http(s) address: nothing is started.
        Assert.Equal(UpdateChecker.UpdateOutcome.Failed, checker.Evaluate(new Catalog(UpdateChoice.Update), Info("ftp://127.0.0.1/setup")));

        // No download address known (URL unset): Evaluate fails before any dialog, and each caller
        // takes its Failed branch.
        Assert.Equal(InstallAction.ForceUpdate, new UpdatePrompt(Info(null)).ResolveUpdateAction());
        Assert.Equal(InstallAction.InstallMandatory, new UpdateDialogBuilder(Info(null)).GetInstallAction());
    }

    private sealed class Catalog(UpdateChoice choice) : IDeviceCatalog
    {
        public UpdateChoice CreateUpdateDialog() => choice;

        public UpdateChoice CreateAlternateDialog() => choice;
    }

    /// <summary>Serves one file at /DownloadTools.zip on 127.0.0.1; anything else is 404.</summary>
    private sealed class FileServer : IDisposable
    {
        private readonly HttpListener listener = new();

        public FileServer(byte[] content, bool chunked = false)
        {
            int port = FreePort();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    if (context.Request.Url!.AbsolutePath == "/DownloadTools.zip")
                    {
                        if (chunked) context.Response.SendChunked = true;
                        else context.Response.ContentLength64 = content.Length;
                        for (int offset = 0; offset < content.Length; offset += 8192)
                        {
                            await context.Response.OutputStream.WriteAsync(content.AsMemory(offset, Math.Min(8192, content.Length - offset)));
                            await context.Response.OutputStream.FlushAsync();
                        }
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }

                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public void Dispose() => listener.Close();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
