/*
 * Base view model for a remote serial-port connection, shared by both connection versions.
 * Subclasses supply connecting, disconnecting and cleanup, while this class holds the status,
 * error code and port selections shown in the UI. Every display string is derived from
 * serialStatus and errorCode. The SerialStatus setter is the one place that announces those
 * derived properties. ConnectCommand switches between connecting and disconnecting based on the
 * current status, and its availability follows the device session's connection state.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using LocalizationResources;

using ToolsResources;

/// <summary>
///     共通化 Version 1 と Version 2 共用遠端串列埠物件。
/// </summary>
abstract partial class SerialConnectionViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Keeps the session for the command's availability check and for subclasses. The physical port
    /// is read from stored settings, with port 1 passed as the default.
    /// </summary>
    public SerialConnectionViewModel(RemoteDeviceSession device)
    {
        this.device = device;
        PhysicalPort = ConfigStore.GetInstance().GetString(
            CommonToolKitSettings.EntryPhysicalPort, CoreStrings.Global_Port1);
    }

    public ObservableCollection<String> RemoteSerialPorts
    {
        // The field starts filled with ports 1 to 20. The null-coalescing assignment only matters
        // after the setter has stored null, and in that case it yields a new empty list.
        get => this.remoteSerialPorts ??= [];
        set
        {
            this.remoteSerialPorts = value;
            OnPropertyChanged(nameof(RemoteSerialPorts));
        }
    }

    /// <summary>
    /// True only when the instance is a SerialPortConnection.
    /// </summary>
    public Boolean IsVersion2 => this is SerialPortConnection;

    public String PhysicalPort
    {
        get => this.physicalPort;
        set
        {
            this.physicalPort = value;
            OnPropertyChanged(nameof(PhysicalPort));
        }
    }

    public String VirtualPort
    {
        get => this.virtualPort;
        set
        {
            this.virtualPort = value;
            OnPropertyChanged(nameof(VirtualPort));
        }
    }

    public SerialConnectionState SerialStatus
    {
        get => this.serialStatus;
        set
        {
            // Raises change events for every property derived from the status; otherwise bindings
            // would keep showing the old status text and button label.
            this.serialStatus = value;

            OnPropertyChanged(nameof(SerialStatus));
            OnPropertyChanged(nameof(IsBusy));
            OnPropertyChanged(nameof(StatusDisplay));
            OnPropertyChanged(nameof(StatusDisplayShort));
            OnPropertyChanged(nameof(ConnectCommandDisplay));
            OnPropertyChanged(nameof(ErrorDisplay));
        }
    }

    /// <summary>
    /// Every state except Disconnected counts as busy.
    /// </summary>
    public Boolean IsBusy => this.serialStatus is not SerialConnectionState.Disconnected;

    public String StatusDisplay
    {
        // Disconnected has no case here, so it falls back to the error text like any unlisted
        // state. For example, with errorCode NoError it shows SerialStatus_NoError.
        get => this.serialStatus switch
        {
            SerialConnectionState.Connected => LocalizationResources_DeviceConnection.SerialStatus_Connected,
            SerialConnectionState.Connecting => LocalizationResources_DeviceConnection.SerialStatus_Connecting,
            SerialConnectionState.Disconnecting => LocalizationResources_DeviceConnection.SerialStatus_Disconnecting,
            _ => GetErrorDisplayString(),
        };
    }

    public String StatusDisplayShort
    {
        // Unlike StatusDisplay, Disconnected has its own short label here. Only unlisted states
        // fall back to the error text.
        get => this.serialStatus switch
        {
            SerialConnectionState.Connected => LocalizationResources_Global.Connected,
            SerialConnectionState.Connecting => LocalizationResources_Global.Connecting_Ellipsis,
            SerialConnectionState.Disconnecting => LocalizationResources_Global.Disconnecting_Ellipsis,
            SerialConnectionState.Disconnected => LocalizationResources_Global.Disconnected,
            _ => GetErrorDisplayString(),
        };
    }

    /// <summary>
    /// Stays empty while there is no error, so the no-error message never appears in this slot.
    /// </summary>
    public String ErrorDisplay => this.errorCode is ErrorCode.NoError ? String.Empty : GetErrorDisplayString();

    String GetErrorDisplayString()
    {
        return this.errorCode switch
        {
            ErrorCode.NoError => LocalizationResources_DeviceConnection.SerialStatus_NoError,
            ErrorCode.LocalPortInUse => LocalizationResources_DeviceConnection.SerialStatus_LocalPortAlreadyInUse,
            ErrorCode.RemotePortInUse => LocalizationResources_DeviceConnection.SerialStatus_RemotePortAlreadyInUse,
            ErrorCode.ConnectToLocalPortFailed => LocalizationResources_DeviceConnection.SerialStatus_ConnectLocalPortFailed,
            ErrorCode.ConnectToRemotePortFailed => LocalizationResources_DeviceConnection.SerialStatus_ConnectRemotePortFailed,
            ErrorCode.Hub4ComDirectoryNotFound => LocalizationResources_DeviceConnection.SerialStatus_Hub4ComNotFound,
            ErrorCode.Unauthorized => LocalizationResources_DeviceConnection.SerialStatus_Unauthorized,
            _ => LocalizationResources_DeviceConnection.SerialStatus_UnknownError
        };
    }

    public virtual String ConfigProblemDisplay => String.Empty;

    /// <summary>
    /// Disconnect is offered during Connecting as well as Connected, matching ConnectCommand, which
    /// calls Disconnect in both states.
    /// </summary>
    public String ConnectCommandDisplay => this.serialStatus switch
    {
        SerialConnectionState.Connected or SerialConnectionState.Connecting => LocalizationResources_Global.Disconnect,
        _ => LocalizationResources_Global.Connect
    };

    /// <summary>
    /// The command is created once, on first access. The execute branch mirrors
    /// ConnectCommandDisplay, and the second delegate ties availability to the device session being
    /// connected.
    /// </summary>
    public ICommand ConnectCommand => this.connectCommand ??= new RelayCommand2
    (
        p =>
        {
            var isRemoteSerialPortConnected = this.serialStatus is SerialConnectionState.Connected;
            var isRemoteSerialPortConnecting = this.serialStatus is SerialConnectionState.Connecting;
            if (isRemoteSerialPortConnected || isRemoteSerialPortConnecting)
            {
                // Passes false for isDisposing because the call comes from the command, not from
                // disposal.
                this.Disconnect(false);
            }
            else
            {
                this.SendConnectingMessage();
            }
        },
        p => this.device.IsDeviceConnected
    );

    public void Dispose()
    {
        this.Dispose2(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// ReleaseManagedResources runs at most once and only when isDisposing is true. isDisposed is
    /// set on either path, so after a call with false, a later Dispose releases nothing.
    /// </summary>
    protected virtual void Dispose2(Boolean isDisposing)
    {
        if (!isDisposed)
        {
            if (isDisposing)
            {
                this.ReleaseManagedResources();
            }
        }

        isDisposed = true;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged(String propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public abstract void SendConnectingMessage();
    public abstract void Disconnect(Boolean isDisposing);
    protected abstract void ReleaseManagedResources();

    protected RemoteDeviceSession device;
    /// <summary>
    /// Holds twenty port names until the list is replaced through RemoteSerialPorts.
    /// </summary>
    ObservableCollection<String>? remoteSerialPorts = new() { // 用於首先填入初始值以避免空引用。
        CoreStrings.Global_Port1, CoreStrings.Global_Port2, CoreStrings.Global_Port3, CoreStrings.Global_Port4, CoreStrings.Global_Port5,
        CoreStrings.Global_Port6, CoreStrings.Global_Port7, CoreStrings.Global_Port8, CoreStrings.Global_Port9, CoreStrings.Global_Port10,
        CoreStrings.Global_Port11, CoreStrings.Global_Port12, CoreStrings.Global_Port13, CoreStrings.Global_Port14, CoreStrings.Global_Port15,
        CoreStrings.Global_Port16, CoreStrings.Global_Port17, CoreStrings.Global_Port18, CoreStrings.Global_Port19, CoreStrings.Global_Port20
    };
    String physicalPort = CoreStrings.Global_Port1; // 用於首先填入初始值以避免空引用。
    String virtualPort = CoreStrings.Global_Port5; // 用於首先填入初始值以避免空引用。
    SerialConnectionState serialStatus = SerialConnectionState.Disconnected;
    /// <summary>
    /// Protected so subclasses can record failures. Assigning it raises no change event, so the
    /// error and status texts refresh only when SerialStatus is next assigned.
    /// </summary>
    protected ErrorCode errorCode = ErrorCode.NoError;
    ICommand? connectCommand;
    Boolean isDisposed;
}
