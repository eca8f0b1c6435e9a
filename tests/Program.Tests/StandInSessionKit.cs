extern alias RemoteShell;

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using AuthenticationResult = RemoteShell::AuthenticationResult;
using ConfigStore = RemoteShell::ConfigStore;
using IConnectionFactory = RemoteShell::IConnectionFactory;
using IResourceHandle = RemoteShell::IResourceHandle;
using MessageKind = RemoteShell::Shell.MessageKind;
using RecordBase = RemoteShell::RecordBase;
using StatusSnapshot = RemoteShell::StatusSnapshot;

namespace Program.Tests;

// What the 004_Shell tests against the stand-in device share: the settings store in a temporary
// folder, the connection window's prompts and the single-instance hold.
internal static class StandInSessionKit
{
    public static ConfigStore Store()
    {
        if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") is not { } home || !home.Contains("program-tests"))
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("program-tests").FullName);
        return ConfigStore.GetInstance();
    }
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
