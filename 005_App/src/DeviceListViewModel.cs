/*
 * Backs a device list view: a discovery command streams devices from the discovery service into an
 * observable collection that the view sees only through a read-only wrapper. A messenger message
 * about a discovered device starts that command on the UI dispatcher unless it is already
 * executing. Each device is wrapped in a view model that shares the operations service. The
 * minimize and close commands forward to that service's ResetDevice and RefreshDevices.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LocalizationResources;
using Microsoft.Extensions.Logging;

public sealed class DeviceListViewModel : ObservableObject, DiscoveryViewModel
{
    private DeviceViewModel? _selectedDevice;
    private readonly IDeviceDiscovery _deviceService;
    private readonly IDeviceOperations _deviceEditor;
    private readonly ILogger<DeviceListViewModel> _logger;
    private bool _isDiscoveryRunning;
    private readonly ObservableCollection<DeviceViewModel> _devices = [];
    /// <summary>
    /// Wraps _devices, so the view sees every change but cannot modify the list itself.
    /// </summary>
    private readonly ReadOnlyObservableCollection<DeviceViewModel> _readOnlyDevices;

    private readonly IAsyncRelayCommand _startDiscovery;
    private readonly IRelayCommand _minimizeCommand;
    private readonly IRelayCommand _closeCommand;

    public DeviceListViewModel(IDeviceDiscovery deviceService,
        IDeviceOperations deviceEditor,
        IMessenger messenger,
        ILogger<DeviceListViewModel> logger)
    {
        _deviceService = deviceService;
        _deviceEditor = deviceEditor;
        _logger = logger;
        _readOnlyDevices = new(_devices);

        messenger.Register<DeviceListViewModel, DeviceDiscoveredMessage>(this,
            async (_, _) =>
            {
                // Skips the message while a run is in progress; otherwise Execute is marshalled
                // onto the dispatcher so the run starts on the UI thread.
                if (StartDiscovery.IsRunning)
                {
                    return;
                }

                await Application.Current.Dispatcher.InvokeAsync(() => StartDiscovery.Execute(null));
            });

        _startDiscovery = new AsyncRelayCommand(StartDiscoveryAsync,
            CanStartDiscovery);

        _minimizeCommand = new RelayCommand(deviceEditor.ResetDevice);

        _closeCommand = new RelayCommand(deviceEditor.RefreshDevices);
    }


    public ReadOnlyObservableCollection<DeviceViewModel> Devices => _readOnlyDevices;

    public DeviceViewModel? SelectedDevice
    {
        get { return _selectedDevice; }
        set { SetProperty(ref _selectedDevice, value); }
    }

    public bool IsDiscoveryRunning
    {
        get => _isDiscoveryRunning;
        set => SetProperty(ref _isDiscoveryRunning, value);
    }

    /// <summary>
    /// Command that is used to enumerate the devices and their current IP configuration info
    /// </summary>
    public IAsyncRelayCommand StartDiscovery => _startDiscovery;

    public IRelayCommand MinimizeCommand => _minimizeCommand;

    public IRelayCommand CloseCommand => _closeCommand;

    /// <summary>
    /// Clears the list, then for each streamed device replaces an entry with the same id in place
    /// or appends it; for example A, B, then A again leaves two entries with the later A first.
    /// </summary>
    private async Task StartDiscoveryAsync(CancellationToken token)
    {
        if (IsDiscoveryRunning)
        {
            return;
        }

        IsDiscoveryRunning = true;
        try
        {
            _devices.Clear();
            var deviceUpdates = _deviceService.DiscoverDevices(token);
            await foreach (var newDevice in deviceUpdates)
            {
                var viewModel = CreateDevice(newDevice);
                var index = FindIndex(_devices, it => it.DeviceID == newDevice.GetDeviceId());
                if (index >= 0)
                {
                    _devices[index] = viewModel;
                }
                else
                {
                    _devices.Add(viewModel);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error when discovering devices");
        }
        finally
        {
            IsDiscoveryRunning = false;
        }
    }

    /// <summary>
    /// Linear search returning the first matching position, or -1 when none match or the list is
    /// empty.
    /// </summary>
    private static int FindIndex(ObservableCollection<DeviceViewModel> items, Predicate<DeviceViewModel> predicate)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (predicate(items[i]))
            {
                return i;
            }
        }
        return -1;
    }

    private bool CanStartDiscovery() => !IsDiscoveryRunning;

    protected DeviceViewModel CreateDevice(DeviceInfo device)
    {
        return new DeviceViewModel(device, _deviceEditor);
    }
}
