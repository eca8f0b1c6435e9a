extern alias RemoteShell;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ClientOptions2 = RemoteShell::ClientOptions2;
using ConfigStore = RemoteShell::ConfigStore;
using DeviceViewModel = RemoteShell::DeviceViewModel;
using IDocumentHost = RemoteShell::IDocumentHost;
using RemoteDevice = RemoteDeviceStandIn.RemoteDevice;
using RemoteDeviceSession = RemoteShell::RemoteDeviceSession;
using SerialConnectionState = RemoteShell::SerialConnectionState;
using SerialPortConnection = RemoteShell::SerialPortConnection;
using DeviceConnection = LocalizationResources.LocalizationResources_DeviceConnection;
using ChannelEvent = RemoteShell::ChannelEvent;
using MountState = RemoteShell::App.AudioDevices.MountState;
using RemoteUsbViewModel = RemoteShell::RemoteUsbViewModel;
using System.Linq;
using System.Reflection;
using Callback = RemoteShell::Callback;
using DisplayChangeInfo = RemoteShell::DisplayChangeInfo;
using RectBatch = RemoteShell::RectBatch;
using RemoteDisplay = RemoteShell::RemoteDisplay;

namespace Program.Tests;

// 004_Shell: remote screen, remote USB and the virtual serial port against the stand-in
// device on 127.0.0.1 (its serial bridge listens on 127.0.0.1:7777, the port the client names).
public class RemoteScreenUsbSerialTests : IDisposable
{
    private const string Password = "device-secret";

    private readonly string _folder = Directory.CreateTempSubdirectory("screen-usb-serial").FullName;
    private readonly RemoteDevice _device;
    private static readonly List<RemoteDevice> ViewedDevices = new();

    public RemoteScreenUsbSerialTests()
    {
        _device = new RemoteDevice(Password, _folder, 0).Start();
    }

    public void Dispose()
    {
        _device.Dispose();
    }

    // The remote desktop tab, when entered, starts viewing on the session's display: the request
    // goes to the device, which answers with its display description and its whole screen in
    // tiles. Decoding them into the frame runs on the main window's dispatcher into a WPF
    // WriteableBitmap (traced); the test's handler comes before the display's. The session stays
    // connected to a device of its own until the run ends: its disconnect stops the viewing on the
    // main window's dispatcher, which can't load here.
    [Fact]
    public async Task ViewingTheScreenBringsTheDevicesDisplayAndItsTiles()
    {
        var device = new RemoteDevice(Password, _folder, 0).Start();
        ViewedDevices.Add(device);
        var session = await StandInSessionKit.OpenSessionAsync(device.Port, Password, DispatchProxy.Create<IDocumentHost, NoHost>(), StandInSessionKit.Options);
        var mode = new TaskCompletionSource<DisplayChangeInfo>();
        var batch = new TaskCompletionSource<RectBatch>();
        session.AddStatusChangedHandler(new Callback((_, e) =>
        {
            if (e.Message.Header.Event == ChannelEvent.ScreenDisplayChanged)
                mode.TrySetResult(e.Message.Read<DisplayChangeInfo>());
            else if (e.Message.Header.Event == ChannelEvent.ScreenUpdate)
                batch.TrySetResult(e.Message.Read<RectBatch>());
        }));

        new RemoteDisplay(session).StartViewing();

        var info = await mode.Task.WaitAsync(TimeSpan.FromSeconds(15));
        var tiles = (await batch.Task.WaitAsync(TimeSpan.FromSeconds(15))).Rects;
        Assert.Single(device.ScreenViewers);
        Assert.Equal(device.Screen.Length, info.Width * info.Height * 3);
        Assert.Equal(info.Width * info.Height, tiles.Sum(t => t.Width * t.Height));
    }

    [Fact]
    public async Task TheSerialPortOpensOnTheDeviceThenFallsBackToIdleWhenTheLocalPortNeverAppears()
    {
        var session = await OpenSessionAsync();
        var serial = new SerialPortConnection(session) { BaudRate = 9600, DataBits = 8 };

        serial.SendConnectingMessage();

        Assert.Equal(SerialConnectionState.Active, serial.SerialStatus);
        Until(() => _device.SerialBridgeLinks.Count == 1);
        Assert.StartsWith("0,9600,8,", _device.SerialBridgeLinks[0]);
        Until(() => serial.SerialStatus == SerialConnectionState.Idle);
        Assert.Equal(DeviceConnection.SerialStatus_ConnectLocalPortFailed, serial.ErrorDisplay);
        Until(() => _device.OpenSerialPorts.Count == 0);
        Assert.False(VirtualComDriver.IsInstalled(serial.VirtualPort));
    }

    [Fact]
    public async Task APortTheDeviceHasOpenAlreadyIsRefusedAsRemotePortInUse()
    {
        var session = await OpenSessionAsync();
        var first = new SerialPortConnection(session);
        _device.OpenSerialPorts[first.PhysicalPort] = default;

        first.SendConnectingMessage();

        Until(() => first.SerialStatus == SerialConnectionState.Idle);
        Assert.Equal(DeviceConnection.SerialStatus_RemotePortAlreadyInUse, first.ErrorDisplay);
        Assert.Empty(_device.SerialBridgeLinks);
    }

    // The USB tab's view model, as the main window makes it; entering the tab asks the device for
    // its USB devices (the hub driver installed).
    private async Task<(RemoteDeviceSession Session, RemoteUsbViewModel Usb)> OpenUsbAsync()
    {
        new InstallerRepairer().RunSecondaryRepair();
        new InstallerRepairer().RunPrimaryRepair();
        var session = await OpenSessionAsync();
        var usb = new RemoteUsbViewModel(session, new DeviceViewModel(session.DeviceInfo, session.ServerProtocol));
        usb.RequestEnumerate();
        Until(() => usb.RemoteUSBDevices.Count == 6);
        return (session, usb);
    }

    private static void Toggle(RemoteUsbViewModel usb, int index)
    {
        usb.SelectedDevice = usb.RemoteUSBDevices[index];
        usb.MountUnmountCommand.Execute(null);
    }

    [Fact]
    public async Task MountingSharesTheDeviceIntoTheLocalHubAndUnmountingReleasesIt()
    {
        var (_, usb) = await OpenUsbAsync();
        Assert.DoesNotContain(usb.RemoteUSBDevices, d => d.Type == RemoteShell::USBType.MassStorage);
        var item = usb.RemoteUSBDevices[0];

        Toggle(usb, 0);

        Until(() => item.Status == MountState.Mounted);
        Assert.True(UecInstaller.IsPortPowered(item.USBPortInfo.GetPrefix(), item.USBPortInfo.GetSuffix()));
        Assert.True(_device.UsbDevices.Single(d => d.Key.Endpoint.Remote1 == item.USBPortInfo.GetPrefix()).Value);

        Toggle(usb, 0);

        Until(() => item.Status == MountState.Unmounted);
        Assert.False(_device.UsbDevices.Single(d => d.Key.Endpoint.Remote1 == item.USBPortInfo.GetPrefix()).Value);
        Assert.False(UecInstaller.IsPortPowered(item.USBPortInfo.GetPrefix(), item.USBPortInfo.GetSuffix()));
    }

    // The mount button is enabled with no device selected: pressing it then does nothing.
    [Fact]
    public async Task MountingWithNoDeviceSelectedDoesNothing()
    {
        var (_, usb) = await OpenUsbAsync();

        usb.MountUnmountCommand.Execute(null);

        Assert.All(usb.RemoteUSBDevices, d => Assert.Equal(MountState.Unmounted, d.Status));
        Assert.DoesNotContain(_device.UsbDevices, d => d.Value);
    }

    // The refusal shows a message box, which needs WPF: here its call throws, after the limit was
    // checked and before anything is sent.
    [Fact]
    public async Task AFifthMountIsRefusedWithoutAskingTheDevice_TheMessageBoxPartNeedsWindows()
    {
        var (_, usb) = await OpenUsbAsync();
        for (var i = 0; i < 4; i++)
        {
            Toggle(usb, i);
            var item = usb.RemoteUSBDevices[i];
            Until(() => item.Status == MountState.Mounted);
        }

        Assert.Contains("PresentationFramework", Assert.Throws<FileNotFoundException>(() => Toggle(usb, 4)).Message);

        Thread.Sleep(300);
        Assert.Equal(MountState.Unmounted, usb.RemoteUSBDevices[4].Status);
        Assert.Equal(4, _device.UsbDevices.Count(d => d.Value));
    }

    private static ConfigStore Store() => StandInSessionKit.Store();

    // A logged-in session on the stand-in device, opened as the connection flow opens it.
    private Task<RemoteDeviceSession> OpenSessionAsync() =>
        StandInSessionKit.OpenSessionAsync(_device.Port, Password, DispatchProxy.Create<IDocumentHost, NoHost>(), StandInSessionKit.Options);

    private static void Until(Func<bool> condition) => StandInSessionKit.Until(condition);
}
