extern alias RemoteShell;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using AttachTarget = RemoteShell::AttachTarget;
using ChannelEvent = RemoteShell::ChannelEvent;
using ClientOptions2 = RemoteShell::ClientOptions2;
using DeviceConnectionChecker = RemoteShell::DeviceConnectionChecker;
using DeviceInfo = RemoteShell::Tools.DeviceInfo;
using FileItem = RemoteShell::FileItem;
using FileTransferViewModel = RemoteShell::FileTransferViewModel;
using IFileBrowserNode = RemoteShell::IFileBrowserNode;
using IFileBrowserViewModel = RemoteShell::IFileBrowserViewModel;
using DeviceViewModel = RemoteShell::DeviceViewModel;
using SystemInfoViewModel = RemoteShell::SystemInfoViewModel;
using ProcessListViewModel = RemoteShell::ProcessListViewModel;
using IDocumentHost = RemoteShell::IDocumentHost;
using InsertPosition = RemoteShell::InsertPosition;
using NameValuePair = RemoteShell::NameValuePair;
using Pairing = RemoteShell::Pairing;
using RemoteDeviceSession = RemoteShell::RemoteDeviceSession;
using SendOptions = RemoteShell::SendOptions;
using SessionHandle = RemoteShell::SessionHandle;
using StringRecord = RemoteShell::StringRecord;
using TextValue2 = RemoteShell::TextValue2;
using TransferAnswer = RemoteShell::TransferAnswer;
using AuthenticationResult = RemoteShell::AuthenticationResult;
using ConfigStore = RemoteShell::ConfigStore;
using ConnectionCredential = RemoteShell::ConnectionCredential;
using DeviceConnector = RemoteShell::DeviceConnector;
using PinnedCertificateStore = RemoteShell::PinnedCertificateStore;
using RecordBase = RemoteShell::RecordBase;
using RemoteDevice = RemoteDeviceStandIn.RemoteDevice;

namespace Program.Tests;

// 004_Shell: connect to a LAN device (the stand-in device on 127.0.0.1) and use the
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

    private static ConfigStore Store() => StandInSessionKit.Store();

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
        Assert.Equal(_device.ProtocolVersion, session.GetProfile().GetName().ChunkSize);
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

    // A logged-in session on the stand-in device, opened as the connection flow opens it.
    private async Task<(RemoteDeviceSession Session, Window Host)> OpenSessionAsync(TransferAnswer answer = TransferAnswer.Overwrite)
    {
        var host = new Window(answer);
        var session = await StandInSessionKit.OpenSessionAsync(_device.Port, Password, host, StandInSessionKit.Options);
        host.Session = session;
        return (session, host);
    }

    private static void Until(Func<bool> condition) => StandInSessionKit.Until(condition);

    private static List<FileItem> Files(params string[] names) => names.Select(n => new FileItem { Name = n }).ToList();

    // The device's login answer grants its rights: the session is interactive and connects by
    // itself, and the main window's tabs (DeviceConnectionChecker, as CheckDevice makes it), the
    // chat, USB and the device-log export are offered.
    [Fact]
    public async Task TheDevicesRightsConnectTheSessionAndOfferItsTabs()
    {
        var (session, _) = await OpenSessionAsync();
        using var _s = session;
        var info = session.DeviceInfo;
        var tabs = new DeviceConnectionChecker(info, info.CanRemoteDesktop);

        Assert.True(session.IsDeviceConnected);
        Assert.True(tabs.TryValidateConnection(out _));
        Assert.Equal((true, true, true, true), (tabs.HasRemoteDesktop(), tabs.HasFileTransfer(), tabs.HasProcesses(), tabs.HasVpn()));
        Assert.True(info.IsRemoteAccessChat && info.CanChat);
        Assert.True(session.SupportsRemoteUSB);
        Assert.True(session.SupportsExportDeviceLogs);
    }

    [Fact]
    public async Task BrowsesTheDeviceFoldersIntoBackAndUp()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "inbox", "sub"));
        File.WriteAllText(Path.Combine(_folder, "inbox", "note.txt"), "12345");
        var (session, _) = await OpenSessionAsync();
        using var _s = session;

        session.NavigateTo("inbox");
        Until(() => session.FolderItems.Any(f => f.Name == "note.txt"));
        Assert.Equal(5, session.FolderItems.Single(f => f.Name == "note.txt").Size);
        Assert.True(session.FolderItems.Single(f => f.Name == "sub").IsFolder);

        session.NavigateTo("inbox\\sub");
        Until(() => session.FullPath == "inbox\\sub" && session.FolderItems.All(f => f.Name != "note.txt"));
        session.NavigateBack();
        Until(() => session.FullPath == "inbox" && session.FolderItems.Any(f => f.Name == "note.txt"));
        File.WriteAllText(Path.Combine(_folder, "inbox", "later.txt"), "x");
        session.NavigateUp();
        Until(() => session.FolderItems.Any(f => f.Name == "later.txt"));
    }

    // The files view's run button: the list hands its selection to the session, which has the
    // device run the selected program (a device that is not Linux runs programs over the LAN).
    [Fact]
    public async Task RunsTheProgramSelectedInTheListOnTheDevice()
    {
        _device.Platform = PlatformID.Win32NT;
        var program = Path.Combine(_folder, "inbox", "job" + RemoteShell::StringDecoder.GetString(1375939870));
        var ran = Path.Combine(_folder, "ran.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(program)!);
        File.WriteAllText(program, "#!/bin/sh\necho ran > '" + ran + "'\n");
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var (session, _) = await OpenSessionAsync();
        using var _s = session;
        session.NavigateTo("inbox");
        Until(() => session.FolderItems.Any(f => f.Name == Path.GetFileName(program)));

        session.SetSelectedFilesFromList(session.FolderItems.Where(f => f.Name == Path.GetFileName(program)).ToList());

        Assert.True(session.TryExecuteSelectedFile(string.Empty));
        Until(() => File.Exists(ran));
    }

    [Fact]
    public async Task TheDevicePaneRenamesAndCreatesAFolderThroughItsOneArgumentCommands()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "inbox"));
        File.WriteAllText(Path.Combine(_folder, "inbox", "old.txt"), "x");
        var (session, _) = await OpenSessionAsync();
        using var _s = session;
        IFileBrowserViewModel pane = session;
        int refreshed = 0, refreshedAfterStop = 0;
        pane.ObserveFolderChanged(() => Interlocked.Increment(ref refreshed));
        // The files view hands back its refresh when it shows another pane.
        Action left = () => Interlocked.Increment(ref refreshedAfterStop);
        pane.ObserveFolderChanged(left);
        pane.StopObservingFolderChanged(left);
        pane.NavigateTo("inbox");
        Until(() => pane.FolderItems.Any(f => f.Name == "old.txt") && refreshed > 0);

        pane.SelectedFile = pane.FolderItems.Single(f => f.Name == "old.txt");
        Assert.True(pane.RenameCommand.CanExecute(null));
        pane.RenameCommand.Execute("new.txt");
        pane.NewFolderCommand.Execute("made");

        Until(() => pane.FolderItems.Any(f => f.Name == "new.txt"));
        Until(() => Directory.Exists(Path.Combine(_folder, "inbox", "made")));
        Assert.Equal(0, refreshedAfterStop);
    }

    [Fact]
    public async Task UploadsThenDownloadsAFileWithIdenticalBytes()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "inbox"));
        var local = Directory.CreateTempSubdirectory("local-folder").FullName;
        var bytes = new byte[100_000];
        new Random(7).NextBytes(bytes);
        File.WriteAllBytes(Path.Combine(local, "data.bin"), bytes);
        var (session, host) = await OpenSessionAsync();
        using var _s = session;
        session.NavigateTo("inbox");
        Until(() => session.FullPath == "inbox");

        // The two-pane view: the local folder on the left, the device on the right.
        var left = new LocalPane { FullPath = local, SelectedFiles = Files("data.bin") };
        var panes = new FileTransferViewModel(session);
        panes.SetLeftPane(left);
        panes.SetRightPane(session);

        panes.TransferFromLeft();
        Until(() => host.States.Contains(RemoteDeviceSession.DocumentRefVariant.Completed) && !session.IsTransferingFiles);
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(_folder, "inbox", "data.bin")));

        left.FullPath = Directory.CreateTempSubdirectory("local-back").FullName;
        // The device's list hands its selection (of the items it shows) to the session.
        Until(() => session.FolderItems.Any(f => f.Name == "data.bin"));
        session.SetSelectedFilesFromList(session.FolderItems.Where(f => f.Name == "data.bin").ToList());
        panes.TransferFromRight();
        Until(() => !session.IsTransferingFiles && File.Exists(Path.Combine(left.FullPath, "data.bin")));
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(left.FullPath, "data.bin")));
    }

    [Fact]
    public async Task AnUploadOfAnExistingFileResumesWhereTheDeviceCopyEnds()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "inbox"));
        var local = Directory.CreateTempSubdirectory("local-folder").FullName;
        var bytes = Enumerable.Range(0, 70_000).Select(i => (byte)(i * 31)).ToArray();
        File.WriteAllBytes(Path.Combine(local, "big.bin"), bytes);
        // The device's copy holds 40000 other bytes: a resume keeps them and sends only the rest.
        File.WriteAllBytes(Path.Combine(_folder, "inbox", "big.bin"), new byte[40_000]);
        var (session, host) = await OpenSessionAsync(TransferAnswer.Resume);
        using var _s = session;
        session.NavigateTo("inbox");
        Until(() => session.FullPath == "inbox");

        session.UploadFiles(local, Files("big.bin"), null);

        Until(() => host.States.Contains(RemoteDeviceSession.DocumentRefVariant.Completed) && !session.IsTransferingFiles);
        Assert.Equal(new[] { "inbox\\big.bin".Replace("\\", RemoteShell::StringDecoder.GetString(1375941733)) }, host.Asked);
        Assert.Equal(new byte[40_000].Concat(bytes.Skip(40_000)), File.ReadAllBytes(Path.Combine(_folder, "inbox", "big.bin")));
    }

    [Fact]
    public async Task ExportsTheDeviceLogIntoALocalFile()
    {
        _device.LogText = "line one\nline two\n";
        var (session, _) = await OpenSessionAsync();
        using var _s = session;

        // The files view's export button: the device gathers its logs, then sends them.
        Assert.True(await session.ExportDeviceLogsAsync().WaitAsync(TimeSpan.FromSeconds(15)));
        var result = await session.StartDeviceLogTransfer().WaitAsync(TimeSpan.FromSeconds(15));

        Assert.True(result.GetSuccess());
        Assert.Equal(_device.LogText, File.ReadAllText(result.GetMessage().Replace(RemoteShell::StringDecoder.GetString(1375941733), Path.DirectorySeparatorChar.ToString())));
    }

    [Fact]
    public async Task ListsTheDeviceProcessesAndKillsOneById()
    {
        using var sleeper = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
        var (session, _) = await OpenSessionAsync();
        using var _s = session;

        var list = new ProcessListViewModel(session, session.ProcessManager);
        await list.RefreshAsync(CancellationToken.None);
        var row = list.Processes.Single(p => p.ID == sleeper.Id);
        Assert.Equal("sleep", row.Name);
        Assert.True(row.MemoryBytes > 0);

        row.KillCommand.Execute(null);
        Assert.True(sleeper.WaitForExit(10000));
        Assert.False(await session.ProcessManager.GetItemAsync(sleeper.Id, CancellationToken.None));
    }

    // A refresh that brings a process's new memory also tells the grid its shown (formatted) memory.
    [Fact]
    public async Task ARefreshedProcessRowShowsItsNewMemory()
    {
        var (session, _) = await OpenSessionAsync();
        using var _s = session;
        var list = new ProcessListViewModel(session, session.ProcessManager);
        await list.RefreshAsync(CancellationToken.None);
        var row = list.Processes.Single(p => p.ID == Environment.ProcessId);
        var changed = new List<string>();
        row.PropertyChanged += (_, e) => { lock (changed) changed.Add(e.PropertyName); };

        var ballast = new byte[64 * 1024 * 1024];
        Array.Fill(ballast, (byte)1);
        await list.RefreshAsync(CancellationToken.None);

        Until(() => { lock (changed) return changed.Contains(nameof(row.FormattedMemory)); });
        GC.KeepAlive(ballast);
    }

    [Fact]
    public async Task TheSystemInfoViewPollsTheDeviceMemoryWhileShown()
    {
        var (session, _) = await OpenSessionAsync();
        using var _s = session;
        using var info = new SystemInfoViewModel(session, new DeviceViewModel(session.DeviceInfo, session.ServerProtocol));
        var changed = new List<string>();
        info.PropertyChanged += (_, e) => { lock (changed) changed.Add(e.PropertyName); };

        // The view turns polling on while it is visible; the session's poll loop then asks the device.
        session.EnableMemoryPolling = true;

        Until(() => info.TotalMemoryMB > 0);
        Assert.True(info.AvailableMemoryMB <= info.TotalMemoryMB);
        Assert.True(info.TotalDiskMB > 0);
        lock (changed) Assert.Contains(nameof(SystemInfoViewModel.TotalMemoryMB), changed);
    }

    [Fact]
    public async Task AChatLineGoesToTheDeviceAndItsAnswerComesBack()
    {
        var (session, _) = await OpenSessionAsync();
        using var _s = session;
        var received = new TaskCompletionSource<(string, string)>();
        session.UIFeatures.ChatMessageReceived += (who, text) => received.TrySetResult((who, text));

        session.Send(ChannelEvent.ChatMessage, new NameValuePair { Value = "hello device" }, SendOptions.None);

        Assert.Equal((_device.Name, "hello device"), await received.Task.WaitAsync(TimeSpan.FromSeconds(15)));
        Assert.Contains("hello device", _device.ChatLog);
    }

    // The local pane of the two-pane view (FileExplorerViewModel reads the local disk through the
    // main window's dispatcher, which needs WPF; its list hands it its selection as SelectedFiles).
    private sealed class LocalPane : IFileBrowserNode
    {
        public IFileBrowserNode PartnerControl { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<FileItem> FolderItems { get; } = new();
        public string FullPath { get; set; }
        public bool IsRemote => false;
        public bool IsTransferingFiles => false;
        public bool CanTransferFiles => true;
        public FileItem SelectedFile { get; set; }
        public List<FileItem> SelectedFiles { get; set; }
        public void NavigateTo(string path) => FullPath = path;
        public void NavigateUp() { }
        public void NavigateBack() { }
    }

    // The connection window: the overwrite question answered as the test says; transfer states kept.
    private sealed class Window : IDocumentHost
    {
        private readonly TransferAnswer _answer;

        public Window(TransferAnswer answer) => _answer = answer;

        public RemoteDeviceSession Session { get; set; }

        public List<RemoteDeviceSession.DocumentRefVariant> States { get; } = new();

        public List<string> Asked { get; } = new();

        public void Navigate(string path, bool isFolder)
        {
            Asked.Add(path);
            Session.SignalTransferResult(_answer, false);
        }

        public void Insert(RemoteDeviceSession.DocumentRefVariant document, InsertPosition position, string name, string value)
        {
            lock (States)
            {
                States.Add(document);
            }
        }

        public void Open(RemoteDeviceSession session) { }
        public bool IsDirty() => false;
        public void Attach(AttachTarget target) { }
        public void Detach() { }
        public void Bind(SessionHandle session) { }
        public void Track(Pairing pairing) { }
        public void Register(StringRecord record) { }
        public void Dispatch(TextValue2 value) { }
        public void Flush() { }
        public void Reload() { }
        public void Select(string name) { }
        public void AddFiles(IReadOnlyCollection<FileItem> files) { }
        public void Remove(string name) { }
    }
}
