extern alias RemoteShell;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xunit;
using AuthenticationResult = RemoteShell::AuthenticationResult;
using ConfigStore = RemoteShell::ConfigStore;
using ConnectionCredential = RemoteShell::ConnectionCredential;
using DeviceConnector = RemoteShell::DeviceConnector;
using IConnectionFactory = RemoteShell::IConnectionFactory;
using IResourceHandle = RemoteShell::IResourceHandle;
using MessageKind = RemoteShell::Shell.MessageKind;
using PinnedCertificateStore = RemoteShell::PinnedCertificateStore;
using RecordBase = RemoteShell::RecordBase;
using RemoteDevice = RemoteDeviceStandIn.RemoteDevice;
using StatusSnapshot = RemoteShell::StatusSnapshot;

namespace Program.Tests;

// 004_Shell [9 of 15]: connect to a LAN device (the stand-in device on 127.0.0.1) and use the
// session. The certificate is self-signed, so every first connect asks whether to trust it.
public class DeviceSessionTests : IDisposable
{
    private const string Password = "device-secret";

    private readonly string _folder = Directory.CreateTempSubdirectory("device-folder").FullName;
    private readonly RemoteDevice _device;

    public DeviceSessionTests()
    {
        _device = new RemoteDevice(Password, _folder, 0).Start();
    }

    public void Dispose()
    {
        _device.Dispose();
    }

    private static ConfigStore Store()
    {
        if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") is not { } home || !home.Contains("program-tests"))
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("program-tests").FullName);
        return ConfigStore.GetInstance();
    }

    private static RecordBase.EndpointRecord Endpoint(RemoteDevice device, string password) =>
        new(new ConnectionCredential("127.0.0.1", "stand-in", password), false, device.Port);

    private static Task<DeviceConnector.ConnectionOutcome> RunAsync(Prompts prompts, PinnedCertificateStore pins) =>
        new DeviceConnector(prompts, new Hold(), pins, Store()).RunAsync();

    [Fact]
    public async Task ConnectsTrustingTheCertificateOnceAndLogsIn()
    {
        var prompts = new Prompts(AuthenticationResult.TrustedOnce, Endpoint(_device, Password));

        var outcome = await RunAsync(prompts, new PinnedCertificateStore(Store()));

        var session = Assert.IsType<DeviceConnector.ConnectionOutcome.ConnectedSession>(outcome);
        Assert.Equal(_device.Port, session.Port);
        Assert.Equal(new[] { _device.Name }, session.ChatParticipants);
        Assert.True(session.GetProfile().GetChannel().IsConnected());
        Assert.Equal(1015u, session.GetProfile().GetName().ChunkSize);
        Assert.Equal(1, prompts.CertificatePrompts);
        session.GetProfile().GetChannel().Disconnect();
    }

    [Fact]
    public async Task AWrongPasswordIsRefusedAndReported()
    {
        var prompts = new Prompts(AuthenticationResult.TrustedOnce, Endpoint(_device, "wrong"));

        var outcome = await RunAsync(prompts, new PinnedCertificateStore(Store()));

        Assert.IsType<DeviceConnector.ConnectionOutcome.StoppedOutcome>(outcome);
        var message = Assert.Single(prompts.Messages);
        Assert.Equal(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.LocalConnectionFailed_LoginFailed, "127.0.0.1"), message);
    }

    [Fact]
    public async Task AnUnreachableAddressIsReported()
    {
        var closed = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        var prompts = new Prompts(AuthenticationResult.TrustedOnce,
            new RecordBase.EndpointRecord(new ConnectionCredential("127.0.0.1", "none", Password), false, port));

        var outcome = await RunAsync(prompts, new PinnedCertificateStore(Store()));

        Assert.IsType<DeviceConnector.ConnectionOutcome.StoppedOutcome>(outcome);
        Assert.Equal(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.ConnectionFailedToHost, "127.0.0.1"), Assert.Single(prompts.Messages));
    }

    [Fact]
    public async Task ARejectedCertificateEndsTheRunWithoutLoggingIn()
    {
        var pins = new PinnedCertificateStore(Store());
        var prompts = new Prompts(AuthenticationResult.Rejected, Endpoint(_device, Password));

        var outcome = await RunAsync(prompts, pins);

        Assert.IsType<DeviceConnector.ConnectionOutcome.StoppedOutcome>(outcome);
        Assert.Equal(1, prompts.CertificatePrompts);
        Assert.False(pins.Validate(IPAddress.Loopback, _device.Certificate).IsPrimary());
    }

    [Fact]
    public async Task APermanentlyTrustedCertificateIsPinnedAndNotAskedAgain()
    {
        var first = new Prompts(AuthenticationResult.TrustedPermanently, Endpoint(_device, Password));
        var outcome = await RunAsync(first, new PinnedCertificateStore(Store()));
        Assert.IsType<DeviceConnector.ConnectionOutcome.ConnectedSession>(outcome);

        // A new store reads the pin back from the saved settings; the next run logs in unasked.
        var again = new Prompts(AuthenticationResult.Rejected, Endpoint(_device, Password));
        var second = await RunAsync(again, new PinnedCertificateStore(Store()));

        Assert.IsType<DeviceConnector.ConnectionOutcome.ConnectedSession>(second);
        Assert.Equal(0, again.CertificatePrompts);
        using var other = new RemoteDevice(Password, _folder, 0);
        Assert.True(new PinnedCertificateStore(Store()).Validate(IPAddress.Loopback, other.Certificate).IsFlagged());
    }

    // The connection window's part: one endpoint request, then a stop; the certificate answer is
    // fixed; messages are kept.
    private sealed class Prompts : IConnectionFactory
    {
        private readonly AuthenticationResult _answer;
        private readonly Queue<RecordBase> _requests = new();

        public Prompts(AuthenticationResult answer, RecordBase.EndpointRecord endpoint)
        {
            _answer = answer;
            _requests.Enqueue(endpoint);
        }

        public int CertificatePrompts { get; private set; }

        public List<string> Messages { get; } = new();

        public IDisposable OpenSession() => new MemoryStream();

        public Task<RecordBase> ReadHeaderAsync() =>
            Task.FromResult(_requests.Count > 0 ? _requests.Dequeue() : new RecordBase.SimpleRecord());

        public Task<AuthenticationResult> AuthenticateAsync(X509Certificate2 certificate, StatusSnapshot validation)
        {
            CertificatePrompts++;
            return Task.FromResult(_answer);
        }

        public Task SendAsync(string message, string title, MessageKind kind)
        {
            Messages.Add(message);
            return Task.CompletedTask;
        }
    }

    // SingleInstanceGuard's named wait handle runs on Windows only.
    private sealed class Hold : IResourceHandle
    {
        public bool TryAcquire(string name) => true;

        public void Release()
        {
        }
    }
}
