extern alias RemoteShell;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using AuthenticationResult = RemoteShell::AuthenticationResult;
using ClientOptions2 = RemoteShell::ClientOptions2;
using ConfigStore = RemoteShell::ConfigStore;
using ConnectionCredential = RemoteShell::ConnectionCredential;
using DeviceConnector = RemoteShell::DeviceConnector;
using DeviceInfo = RemoteShell::Tools.DeviceInfo;
using IConnectionFactory = RemoteShell::IConnectionFactory;
using IDocumentHost = RemoteShell::IDocumentHost;
using DeviceConnectionViewModel = RemoteShell::DeviceConnectionViewModel;
using PinnedCertificateStore = RemoteShell::PinnedCertificateStore;
using RemoteDeviceSession = RemoteShell::RemoteDeviceSession;
using IResourceHandle = RemoteShell::IResourceHandle;
using MessageKind = RemoteShell::Shell.MessageKind;
using RecordBase = RemoteShell::RecordBase;
using StatusSnapshot = RemoteShell::StatusSnapshot;

namespace Program.Tests;

// What the 004_Shell tests against the stand-in device share: the settings store in a temporary
// folder, the connection window's prompts, the single-instance hold and a connected session.
internal static class StandInSessionKit
{
    public static ConfigStore Store()
    {
        if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") is not { } home || !home.Contains("program-tests"))
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("program-tests").FullName);
        return ConfigStore.GetInstance();
    }

    // A LAN session with the stand-in device on 127.0.0.1, opened as DeviceConnectionViewModel's
    // connection flow opens it (its window aside): DeviceConnector's run (certificate trusted
    // once), the device's info from its login answer, then OpenLanSession, which connects the
    // session when the device allows remote desktop. The options, made after the run (so off the
    // test's synchronization context: their dispatcher runs at once), get the connection.
    public static async Task<RemoteDeviceSession> OpenSessionAsync(int port, string password, IDocumentHost host, Func<ClientOptions2> makeOptions)
    {
        var store = Store();
        var endpoint = new RecordBase.EndpointRecord(new ConnectionCredential("127.0.0.1", "stand-in", password), false, port);
        var connector = new DeviceConnector(new Prompts(AuthenticationResult.TrustedOnce, endpoint), new Hold(), new PinnedCertificateStore(store), store);
        var connected = Assert.IsType<DeviceConnector.ConnectionOutcome.ConnectedSession>(await connector.RunAsync());
        var profile = connected.GetProfile();
        var options = makeOptions();
        var info = new DeviceInfo(profile.GetName(), profile.GetId(), profile.GetFeatures(), connected.GetHost(), options.GetPreferences());
        return DeviceConnectionViewModel.OpenLanSession(connected, connector, info, host, options);
    }

    // The options of a plain LAN session (no command-line options).
    public static ClientOptions2 Options()
    {
        var options = new ClientOptions2();
        options.Initialize(string.Empty);
        return options;
    }

    public static void Until(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "timed out");
            Thread.Sleep(20);
        }
    }
}

// A connection window that answers nothing (DispatchProxy.Create<IDocumentHost, NoHost>()).
public class NoHost : DispatchProxy
{
    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.ReturnType == typeof(bool) ? false : null;
}

// The connection window's part: one endpoint request, then a stop; the certificate answer is
// fixed; messages are kept.
internal sealed class Prompts : IConnectionFactory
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
internal sealed class Hold : IResourceHandle
{
    public bool TryAcquire(string name) => true;

    public void Release()
    {
    }
}
