extern alias RemoteShell;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ConfigStore = RemoteShell::ConfigStore;
using ConnectionCredential = RemoteShell::ConnectionCredential;
using ConnectionViewModel = RemoteShell::ConnectionViewModel;
using LocalDevicesViewModel = RemoteShell::LocalDevicesViewModel;
using LocalDeviceViewModel = RemoteShell::LocalDeviceViewModel;
using RecordBase = RemoteShell::RecordBase;
using StartOptions = RemoteShell::StartOptions;
using AppBootstrapper = RemoteShell::Shell.AppBootstrapper;
using ClientOptions2 = RemoteShell::ClientOptions2;
using DeviceService = RemoteShell::DeviceService;
using VpnLogicFactory = RemoteShell::VpnLogicFactory;

namespace Program.Tests;

// ConfigStore is one store per process; another test class rewrites its file (which reloads it),
// so these run apart from the others.
[CollectionDefinition(nameof(ClientStartTests), DisableParallelization = true)]
public class ClientStartCollection { }

// 004_Shell: the client's start, main window and saved devices.
[Collection(nameof(ClientStartTests))]
public class ClientStartTests : IClassFixture<CommonServiceFixture>
{
    private readonly CommonServiceFixture service;

    public ClientStartTests(CommonServiceFixture service)
    {
        this.service = service;
    }

    private static ConfigStore Store() => StandInSessionKit.Store();

    // The device window is a WPF dialog: here each opening gives the next answer (null = cancel),
    // and the message boxes are recorded.
    private static LocalDevicesViewModel Devices(List<string> errors, params ConnectionCredential?[] answers)
    {
        var queue = new Queue<ConnectionCredential?>(answers);
        var devices = new LocalDevicesViewModel(Store().GetCredentials());
        devices.ShowDeviceWindow = device =>
        {
            device.result = queue.Count > 0 ? queue.Dequeue() : null;
            return Task.CompletedTask;
        };
        devices.ShowError = (message, caption) => errors.Add(message);
        devices.ConfirmRemove = (message, caption) => true;
        return devices;
    }

    private static bool Saved(string address, string name) =>
        Store().GetCredentials().Any(c => c.Address == address && c.Name == name);

    [Fact]
    public async Task SavedDeviceIsAddedAndADuplicateOrABadHostIsRefused()
    {
        ConfigStore store = Store();
        var errors = new List<string>();
        var lab = new ConnectionCredential("192.0.2.41", "lab", "");

        await Devices(errors, lab).AddLocalDeviceCommand.ExecuteAsync(null);
        Assert.True(Saved("192.0.2.41", "lab"));
        Assert.Contains("192.0.2.41", File.ReadAllText(store.GetConfigFilePath()));

        // The same address and name again, then a host that is no host name: each is refused and
        // the dialog opens again (cancelled here).
        LocalDevicesViewModel devices = Devices(errors, new ConnectionCredential("192.0.2.41", "lab", "other"), new ConnectionCredential("no such host!", "x", ""), null);
        int before = devices.LocalDevices.Count;
        await devices.AddLocalDeviceCommand.ExecuteAsync(null);
        Assert.Equal(before, devices.LocalDevices.Count);
        Assert.Equal(2, errors.Count);
        Assert.Equal(1, store.GetCredentials().Count(c => c.Address == "192.0.2.41"));
        Assert.False(Saved("no such host!", "x"));

        // An empty host cannot even be saved from the device window.
        var empty = new LocalDeviceViewModel(null) { Address = "  " };
        Assert.False(empty.SaveCommand.CanExecute(null));
        empty.Address = "device.lan";
        Assert.True(empty.SaveCommand.CanExecute(null));
    }

    [Fact]
    public async Task SavedDeviceIsEditedThenRemoved()
    {
        var errors = new List<string>();
        Store().AddCredential(new ConnectionCredential("192.0.2.42", "old", ""));
        LocalDevicesViewModel devices = Devices(errors, new ConnectionCredential("192.0.2.43", "new", ""));
        devices.SelectedLocalDevice = devices.LocalDevices.Single(c => c.Address == "192.0.2.42");

        await devices.EditLocalDeviceCommand.ExecuteAsync(null);
        Assert.Empty(errors);
        Assert.False(Saved("192.0.2.42", "old"));
        Assert.True(Saved("192.0.2.43", "new"));
        Assert.Equal("192.0.2.43", devices.LocalDevices.Last().Address);

        devices.SelectedLocalDevice = devices.LocalDevices.Last();
        devices.RemoveLocalDeviceCommand.Execute(null);
        Assert.False(Saved("192.0.2.43", "new"));
        Assert.DoesNotContain(devices.LocalDevices, c => c.Address == "192.0.2.43");
    }

    // The connection dialog: a saved device's password is sent though only a placeholder shows;
    // typing another one replaces it.
    [Fact]
    public async Task ConnectionDialogSendsTheSavedPasswordUntilAnotherIsTyped()
    {
        var dialog = new ConnectionViewModel(Store()) { IsConnectCommandEnabled = true };
        dialog.TargetDevice = new ConnectionCredential("192.0.2.44", "kept", "saved-secret");
        dialog.Address = "192.0.2.44";
        Assert.True(dialog.UsingStoredPassword);
        Assert.NotEqual("saved-secret", dialog.Password);

        Task<RecordBase> answer = dialog.AwaitConnectionResult();
        dialog.ConnectCommand.Execute(null);
        var endpoint = Assert.IsType<RecordBase.EndpointRecord>(await answer);
        Assert.Equal(("192.0.2.44", "saved-secret", true, 5936), (endpoint.GetAddress().Address, endpoint.GetAddress().Password, endpoint.GetKeepAlive(), endpoint.Port));

        dialog.Password = "typed";
        answer = dialog.AwaitConnectionResult();
        dialog.ConnectCommand.Execute(null);
        Assert.Equal("typed", ((RecordBase.EndpointRecord)await answer).GetAddress().Password);

        answer = dialog.AwaitConnectionResult();
        dialog.CloseCommand.Execute(null);
        Assert.IsType<RecordBase.SimpleRecord>(await answer);
    }

    // The start's command line carries DeviceConnectionViewModel's constructor values (the view
    // model itself needs its WPF window): a cloud target with its GUIDs, or a LAN start with none.
    [Fact]
    public void CommandLineGivesTheViewModelsCloudOrLanValues()
    {
        Guid account = Guid.NewGuid(), login = Guid.NewGuid(), pro = Guid.NewGuid();
        StartOptions cloud = StartOptions.Parse(new[] { "--configName", "relay", "--apiAddress", "https://127.0.0.1:5001", "--accountGuid", account.ToString(),
            "--targetId", "dev-7", "--loginGuid", login.ToString(), "--proSessionGuid", pro.ToString(), "--isInteractive", "--clientId", "c1", "--options", "o=1", "--language", "de" });
        Assert.True(cloud.IsCloud);
        Assert.Equal(("relay", "https://127.0.0.1:5001", account, "dev-7", login, (Guid?)pro, true, "c1", "o=1", "de"),
            (cloud.ConfigName, cloud.ApiAddress, cloud.AccountGuid, cloud.TargetId, cloud.LoginGuid, cloud.ProSessionGuid, cloud.IsInteractive, cloud.ClientId, cloud.OptionsValue, cloud.Language));

        StartOptions lan = StartOptions.Parse(new[] { "--clientId", "c2" });
        Assert.False(lan.IsCloud);
        Assert.Null(lan.ProSessionGuid);
        Assert.Equal("c2", lan.ClientId);

        Assert.Throws<FormatException>(() => StartOptions.Parse(new[] { "--loginGuid", "not-a-guid" }));
        Assert.Throws<ArgumentException>(() => StartOptions.Parse(new[] { "--targetId" }));
        Assert.Throws<ArgumentException>(() => StartOptions.Parse(new[] { "--unknown", "x" }));
    }

    // What the start hands DeviceConnectionViewModel besides the command line's values (the view
    // model itself needs its WPF window): the sessions' options, whose kind the view model's
    // constructor reads from --options, with the VPN's host side, the helper service found under
    // the machine's application data folder as the service puts its socket there.
    [Fact]
    public void StartGivesTheViewModelSessionOptionsWithTheHelperServiceForTheVpn()
    {
        StartOptions lan = StartOptions.Parse(new[] { "--clientId", "c3", "--options", "service" });

        ClientOptions2 options = AppBootstrapper.CreateClientOptions(service.Root, "lo");
        options.Initialize(lan.OptionsValue);

        Assert.True(options.IsServiceInstance());
        Assert.False(options.IsSerialClientInstance());
        Assert.IsType<VpnLogicFactory>(options.GetPlatformLogicFactory());
        // The devices' mode questions (file transfer and processes below protocol 1030, USB) need an answer.
        Assert.False(options.GetPreferences().IsLinuxPeerToPeerMode());
        Assert.True(DeviceService.Instance().Initialize());

        AppBootstrapper.CreateClientOptions(Directory.CreateTempSubdirectory("no-helper").FullName, "lo");
        Assert.False(DeviceService.Instance().Initialize());
    }
}
