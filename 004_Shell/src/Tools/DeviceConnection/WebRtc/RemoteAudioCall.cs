/*
 * Manages a WebRTC audio call to a remote device, hosted in a WebView2 through a controller
 * object, and exposes bindable state (enabled flag, toggle caption, ICE status) for a WPF view.
 * The constructor creates the signalling object, registers its callbacks and loads the saved
 * device labels. SetWebViewController must be called before a call is started, because starting
 * and device checks dereference the controller without a null check. ToggleAudioAsync is the
 * single entry point for starting and stopping. Device choices are remembered by label in
 * ConfigStore and are resolved to device IDs only when a call starts.
 */
using Microsoft.Web.WebView2.Wpf;
using Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Tools.DeviceConnection.WebRtc.Core;

namespace Tools.DeviceConnection.WebRtc;

internal class RemoteAudioCall : IDisposable, INotifyPropertyChanged
{
    private const string InputAudioDeviceKey = "InputAudioDevice";
    private const string OutputAudioDeviceKey = "OutputAudioDevice";
    /// <summary>
    /// Built in the constructor with this instance passed in; its callbacks feed remote candidates
    /// and answers into the controller.
    /// </summary>
    readonly ClientBase2 signalling;
    private readonly ServiceBase configurationProvider;
    private WebRtcWebViewController? webRtcWebViewController;

    public event Action? AudioCallStopped;

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    private bool isEnabled;
    public bool IsEnabled
    {
        get => isEnabled;
        // Also raises AudioToggleText, because that caption is computed from IsEnabled and bound
        // views would otherwise keep the old text.
        set
        {
            isEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged(nameof(AudioToggleText));
        }
    }

    public string AudioToggleText => IsEnabled ? LocalizationResources.LocalizationResources_DeviceConnection.StopAudioCall : LocalizationResources.LocalizationResources_DeviceConnection.StartAudioCall;

    private IceConnectionStatus status;
    public IceConnectionStatus Status
    {
        get => status;
        set
        {
            status = value;
            OnPropertyChanged(nameof(Status));
        }
    }

    /// <summary>
    /// Set for the duration of ToggleAudioAsync so that a second toggle arriving meanwhile is
    /// ignored instead of starting or stopping twice.
    /// </summary>
    private bool isToggling;
    public bool IsToggling
    {
        get => isToggling;
        private set => isToggling = value;
    }

    public RemoteAudioCall(RemoteDeviceSession device, ServiceBase configurationProvider)
    {
        this.configurationProvider = configurationProvider;
        // Handlers are registered before anything else so that signalling traffic is routed to the
        // controller as soon as one is attached; until then the null-conditional calls drop it.
        signalling = new AudioCallTimeout(device, this);

        SetSignallingHandlers();
        Status = IceConnectionStatus.New;
        LoadSelectedAudioDevices();
    }

    public void SetWebViewController(WebView2 webView)
    {
        // Each call replaces the controller and subscribes to its status and error events; an
        // earlier controller keeps its own subscriptions.
        webRtcWebViewController = new ( webView, signalling);
        webRtcWebViewController.IceConnectionStatusChanged += OnConnectionStateChanged;
        webRtcWebViewController.WebViewError += OnWebViewError;
    }

    private void SetSignallingHandlers()
    {
        signalling.AddResponded(candidate =>
        {
            webRtcWebViewController?.SetRemoteIceCandidate(candidate);
        });

        signalling.AddNotified(answer =>
        {
            webRtcWebViewController?.SetRemoteAswer(answer);
        });

        // A refresh from signalling flips the call state; HandleTaskResult then logs and shows any
        // exception from the toggle.
        signalling.AddRefreshed(() => ToggleAudioAsync().ContinueWith(HandleTaskResult));
    }

    private MediaDevice? selectedInputDevice;
    private MediaDevice? selectedOutputDevice;
    public string? SelectedInputDeviceLabel { get; private set; }
    public string? SelectedOutputDeviceLabel { get; private set; }

    private bool IsSelectedInputDevice(MediaDevice x) => x.Label == SelectedInputDeviceLabel;
    private bool IsSelectedOutputDevice(MediaDevice x) => x.Label == SelectedOutputDeviceLabel;

    /// <summary>
    /// Returns an empty list while no controller is attached, so a device picker can be filled
    /// before the WebView is ready.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetInputDeviceLabelsAsync() 
        => webRtcWebViewController == null ? [] : (await webRtcWebViewController.EnumerateInputDevicesAsync()).Select(e => e.Label).ToList();
    public async Task<IReadOnlyList<string>> GetOutputDeviceLabelsAsync()
        => webRtcWebViewController == null ? [] : (await webRtcWebViewController.EnumerateOutputDevicesAsync()).Select(e => e.Label).ToList();

    public void SaveSelectedInputDevice(string selectedInputDevice)
    {
        SelectedInputDeviceLabel = selectedInputDevice;
        SaveSelectedDevice(SelectedInputDeviceLabel, InputAudioDeviceKey);
    }
    public void SaveSelectedOutputDevice(string selectedOutputDevice)
    {
        SelectedOutputDeviceLabel = selectedOutputDevice;
        SaveSelectedDevice(SelectedOutputDeviceLabel, OutputAudioDeviceKey);
    }

    /// <summary>
    /// The in-memory label is already updated by the callers; only the write to ConfigStore and
    /// Save run on a background task, so the caller does not wait for disk.
    /// </summary>
    public void SaveSelectedDevice(string selectedDeviceName, string configurationKey)
    {
        Task.Run(() =>
        {
            ConfigStore.GetInstance().SetString(configurationKey, selectedDeviceName);
            ConfigStore.GetInstance().Save();
        });
    }

    private void LoadSelectedAudioDevices()
    {
        // A missing key yields an empty label, which matches no device unless one has an empty
        // label, so CheckSelectedDevicesAsync then asks the user to choose.
        SelectedInputDeviceLabel = ConfigStore.GetInstance().GetString(InputAudioDeviceKey, string.Empty);
        SelectedOutputDeviceLabel = ConfigStore.GetInstance().GetString(OutputAudioDeviceKey, string.Empty);
    }

    public async Task ToggleAudioAsync()
    {
        // If the previous toggle is still awaiting device enumeration or ICE server retrieval,
        // this call returns without doing anything.
        if (IsToggling)
            return;

        IsToggling = true;
        try
        {
            if (IsEnabled)
            {
                Stop();
                AudioCallStopped?.Invoke();
                IsEnabled = false;
                return;
            }

            // When either saved device is not found, the call stays disabled and IsEnabled is not
            // touched.
            if (!await CheckSelectedDevicesAsync())
                return;

            IsEnabled = true;
            // Status is set to Checking before the connection exists; later values come from the
            // controller's status events.
            Status = IceConnectionStatus.Checking;

            await StartAsync();
        }
        finally
        {
            // Runs even when StartAsync throws, so the guard never stays stuck and later toggles
            // still work.
            IsToggling = false;
        }
    }

    public async Task StartAsync()
    {
        FileSelection configuration = await configurationProvider.GetIceServersAsync();

        // Uses the device IDs resolved by CheckSelectedDevicesAsync; if called directly without
        // that check, both are null and empty strings are passed.
        webRtcWebViewController!.InitializeAudioConnection(configuration, selectedInputDevice?.DeviceId ?? string.Empty, selectedOutputDevice?.DeviceId ?? string.Empty);
    }

    public void Stop()
    {
        // Signalling is notified before the local connection is closed.
        signalling.Ping();

        webRtcWebViewController?.CloseAudioConnection();

        Status = IceConnectionStatus.Closed;
        // Clearing the resolved devices forces the next start to enumerate again, so a device that
        // was unplugged or renamed is detected.
        selectedInputDevice = null;
        selectedOutputDevice = null;
    }

    private async Task<bool> CheckSelectedDevicesAsync()
    {
        var devices = await webRtcWebViewController!.EnumerateDevicesAsync(string.Empty);
        // Matching is by exact label; if two devices share a label, the first enumerated one wins.
        selectedInputDevice = devices.Where(IsSelectedInputDevice).FirstOrDefault();
        selectedOutputDevice = devices.Where(IsSelectedOutputDevice).FirstOrDefault();

        // Dispatcher.Invoke blocks until the message box is dealt with on the UI thread, since
        // this method may resume on another thread.
        if (selectedInputDevice == null || selectedOutputDevice == null)
            AppBootstrapper.MainWindow.Dispatcher.Invoke(() => MessageBoxHelper.ShowMessageWithButtons(LocalizationResources.LocalizationResources_DeviceConnection.SelectInputOutputDevices, LocalizationResources.LocalizationResources_DeviceConnection.DeviceSelection, MessageKind.Information, false, string.Empty));

        return selectedInputDevice != null && selectedOutputDevice != null;
    }

    private void OnConnectionStateChanged(object? sender, IceConnectionStatusEventArgs e)
    {
        Status = e.GetStatus().ConnectionStatus;
        // Only Failed resets IsEnabled; Disconnected or Closed statuses leave the toggle as it is.
        if (Status == IceConnectionStatus.Failed)
        {
            IsEnabled = false;
            LogAndShowError("RemoteAudioCall:", LocalizationResources.LocalizationResources_DeviceConnection.CannotInitializeAudioConnection);
        }
    }

    private void OnWebViewError(object? _, (string StackTrace, string Message) e)
    {
        LogAndShowError(e.StackTrace, e.Message);
    }

    /// <summary>
    /// Disposing always pings signalling and closes the connection, even if no call was started.
    /// </summary>
    public void Dispose() => Stop();

    private static void HandleTaskResult(Task t)
    {
        if(t.Exception != null)
        {
            // For example, an aggregate message "X" with inner messages "A" and "B" is logged as
            // "X" followed by " Inner exceptions: A,B".
            string errorToLog = t.Exception.Message
                + " " + " Inner exceptions: " 
                + string.Join(",", t.Exception.InnerExceptions.Select(e => e.Message));
            LogAndShowError(errorToLog);
        }
    }

    private static void LogAndShowError(string errorToLog, string? errorMessage = null)
    {
        Serilog.Log.Logger.Error(errorToLog);
        // When no separate user message is given, the logged text itself is shown in the error
        // box.
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() => MessageBoxHelper.ShowMessageWithButtons(errorMessage ?? errorToLog, LocalizationResources.LocalizationResources_DeviceConnection.AudioCall, MessageKind.Error, false, string.Empty));
    }
}
