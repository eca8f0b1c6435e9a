using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Serilog;
using Shell;
using EncapsulationMode = App.AudioDevices.DataPortMode;
using FlowControl = App.AudioDevices.FlowControl;

internal sealed partial class SerialPortConnection : SerialConnectionViewModel
{
    private IList<EditionInfo> _encapsulationTypes;

    private bool _nagleAlgorithm;

    private bool _strictedBaudRate;

    private Parity _parity;

    private FlowControl _flowControl;

    private bool _hasConfigProblem;

    private IDriverSetup _serialPortListener;

    private readonly object _stateLocker = new object();

    private readonly object _portListLocker = new object();

    private HandlerBase _currentState;

    private bool _isDeactivated;

    private EncapsulationMode _encapsulation;

    private bool _telnet;

    private int _baudRate;

    private int _dataBits;

    private StopBits _stopBits;

    public IList<EditionInfo> EncapsulationTypes
    {
        get
        {
            _encapsulationTypes ??= EncapsulationHelper.GetEncapsulations(device.ClientVersion);
            return _encapsulationTypes;
        }
    }

    public EncapsulationMode EncapsulationResult
    {
        get => EncapsulationHelper.GetEncapsulation(device.ClientVersion, this);
        set
        {
            EncapsulationHelper.SetEncapsulation(device.ClientVersion, this, value);
            // Changing the encapsulation also changes the config problem display and whether port
            // settings are editable, so those dependents are refreshed here.
            OnPropertyChanged(StringDecoder.GetString(1375954748));
            OnPropertyChanged(StringDecoder.GetString(1375954903));
        }
    }

    public EncapsulationMode Encapsulation
    {
        get => _encapsulation;
        set
        {
            if (_encapsulation != value)
            {
                _encapsulation = value;
                NotifyEncapsulationChanged();
            }
        }
    }

    public bool Telnet
    {
        get => _telnet;
        set
        {
            if (_telnet != value)
            {
                _telnet = value;
                NotifyEncapsulationChanged();
            }
        }
    }

    private void NotifyEncapsulationChanged()
    {
        OnPropertyChanged(StringDecoder.GetString(1375954922));
        OnPropertyChanged(StringDecoder.GetString(1375954816));

        // A settings change while a session is not idle cannot take effect on the running port, so
        // the first such change raises the config problem flag; later changes leave it set.
        if (SerialStatus != SerialConnectionState.Idle && !_hasConfigProblem)
        {
            HasConfigProblem = true;
            OnPropertyChanged(StringDecoder.GetString(1375954748));
            OnPropertyChanged(StringDecoder.GetString(1375954903));
        }
    }

    public bool NagleAlgorithm
    {
        get => _nagleAlgorithm;
        set
        {
            if (_nagleAlgorithm != value)
            {
                _nagleAlgorithm = value;
                OnPropertyChanged(StringDecoder.GetString(1375954854));

                if (SerialStatus != SerialConnectionState.Idle && !_hasConfigProblem)
                {
                    HasConfigProblem = true;
                    OnPropertyChanged(StringDecoder.GetString(1375954748));
                    OnPropertyChanged(StringDecoder.GetString(1375954903));
                }
            }
        }
    }

    public bool StrictedBaudRate
    {
        get => _strictedBaudRate;
        set
        {
            if (_strictedBaudRate != value)
            {
                _strictedBaudRate = value;
                OnPropertyChanged(StringDecoder.GetString(1375954867));

                if (SerialStatus != SerialConnectionState.Idle && !_hasConfigProblem)
                {
                    HasConfigProblem = true;
                    OnPropertyChanged(StringDecoder.GetString(1375954748));
                    OnPropertyChanged(StringDecoder.GetString(1375954903));
                }
            }
        }
    }

    /// <summary>
    /// Line settings such as baud rate and parity only apply when the effective encapsulation
    /// carries plain data.
    /// </summary>
    public bool IsPortConfigEnabled => EncapsulationResult == EncapsulationMode.DataOnly;

    public int BaudRate
    {
        get => _baudRate;
        set
        {
            if (_baudRate != value)
            {
                _baudRate = value;
                OnPropertyChanged(StringDecoder.GetString(1375954792));

                if (SerialStatus != SerialConnectionState.Idle && !_hasConfigProblem)
                {
                    HasConfigProblem = true;
                    OnPropertyChanged(StringDecoder.GetString(1375954748));
                    OnPropertyChanged(StringDecoder.GetString(1375954903));
                }
            }
        }
    }

    public int DataBits
    {
        get => _dataBits;
        set
        {
            if (_dataBits != value)
            {
                _dataBits = value;
                OnPropertyChanged(StringDecoder.GetString(1375954811));

                if (SerialStatus != SerialConnectionState.Idle && !_hasConfigProblem)
                {
                    HasConfigProblem = true;
                    OnPropertyChanged(StringDecoder.GetString(1375954748));
                    OnPropertyChanged(StringDecoder.GetString(1375954903));
                }
            }
        }
    }

    public Parity Parity
    {
        get => _parity;
        set
        {
            // Unlike the other settings, no equality check is made, so assigning the same value
            // still raises change notices and can set the config problem flag during a session.
            _parity = value;
            OnPropertyChanged(StringDecoder.GetString(1375954698));

            if (SerialStatus != SerialConnectionState.Idle && !_hasConfigProblem)
            {
                HasConfigProblem = true;
                OnPropertyChanged(StringDecoder.GetString(1375954748));
                OnPropertyChanged(StringDecoder.GetString(1375954903));
            }
        }
    }

    public StopBits StopBits
    {
        get => _stopBits;
        set
        {
            _stopBits = value;
            OnPropertyChanged(StringDecoder.GetString(1375954719));

            if (SerialStatus != SerialConnectionState.Idle && !_hasConfigProblem)
            {
                HasConfigProblem = true;
                OnPropertyChanged(StringDecoder.GetString(1375954748));
                OnPropertyChanged(StringDecoder.GetString(1375954903));
            }
        }
    }

    public FlowControl FlowControl
    {
        get => _flowControl;
        set
        {
            _flowControl = value;
            OnPropertyChanged(StringDecoder.GetString(1375954734));

            if (SerialStatus != SerialConnectionState.Idle && !_hasConfigProblem)
            {
                HasConfigProblem = true;
                OnPropertyChanged(StringDecoder.GetString(1375954748));
                OnPropertyChanged(StringDecoder.GetString(1375954903));
            }
        }
    }

    public bool HasConfigProblem
    {
        get => _hasConfigProblem;
        set
        {
            if (_hasConfigProblem != value)
            {
                _hasConfigProblem = value;
                OnPropertyChanged(StringDecoder.GetString(1375954748));
                OnPropertyChanged(StringDecoder.GetString(1375954903));
            }
        }
    }

    public override string ConfigProblemDisplay
    {
        get
        {
            if (!HasConfigProblem)
            {
                return string.Empty;
            }

            return LocalizationResources.LocalizationResources_DeviceConnection.SerialConfigProblem;
        }
    }

    /// <summary>
    /// Setting the same handler instance again is ignored, so status and config problem updates
    /// only run on a real state change.
    /// </summary>
    public HandlerBase CurrentState
    {
        get => _currentState;
        set
        {
            if (ReferenceEquals(_currentState, value))
            {
                return;
            }

            _currentState = value;
            OnPropertyChanged(StringDecoder.GetString(1375954506));
            UpdateSerialStatus();

            // Returning to idle means the next session will pick up the current settings, so any
            // pending config problem is cleared.
            if (SerialStatus == SerialConnectionState.Idle)
            {
                HasConfigProblem = false;
                OnPropertyChanged(StringDecoder.GetString(1375954748));
                OnPropertyChanged(StringDecoder.GetString(1375954903));
            }
        }
    }

    /// <summary>
    /// Every call into the current handler is made under the state lock, so transitions cannot
    /// interleave with the setup worker or disposal.
    /// </summary>
    public override void SendConnectingMessage()
    {
        lock (_stateLocker)
        {
            CurrentState.Connect();
        }
    }

    public override void Disconnect(
        bool isOpenApp)
    {
        if (isOpenApp)
        {
            lock (_stateLocker)
            {
                CurrentState.OnBegin();
            }
        }
        else
        {
            lock (_stateLocker)
            {
                CurrentState.OnStep();
            }
        }
    }

    /// <summary>
    /// Releases every port recorded as registered by a previous run. A port is dropped from the
    /// record only after its release call returns, so when an exception stops the loop, the ports
    /// not yet reached stay recorded for the next cleanup. The finally block writes back whatever
    /// remains, which is empty when the stored list was empty.
    /// </summary>
    public static void CleanupStalePorts()
    {
        List<string> remainingPorts = null;
        try
        {
            var releaser = new PortReleaser();

            var portList = ConfigStore.GetInstance()
                .GetString(StringDecoder.GetString(1375954234), string.Empty)
                .Split(';')
                .ToList();
            // Splitting an empty stored value yields one empty entry, and it must not be treated
            // as a port name. Remove only drops the first empty entry.
            portList.Remove(string.Empty);
            remainingPorts = new List<string>(portList);

            foreach (var port in portList)
            {
                Log.Information(StringDecoder.GetString(1375954390) + port);
                releaser.SelectPort(port);
                remainingPorts.Remove(port);
            }
        }
        catch
        {
            Log.Error(StringDecoder.GetString(1375954417));
        }
        finally
        {
            ConfigStore.GetInstance().SetString(
                StringDecoder.GetString(1375954234),
                JoinPorts(remainingPorts));
            ConfigStore.GetInstance().Save();
        }
    }

    /// <summary>
    /// Request and update send the same field mapping and differ only in the operation. Booleans go
    /// out as 1 or 0 and enums as their integer values.
    /// </summary>
    public void SendPortConfigRequest()
    {
        Log.Information(StringDecoder.GetString(1375954345) + PhysicalPort + StringDecoder.GetString(1375954012));

        device.Send(
            ChannelEvent.SerialPortConfig,
            new UserSettings()
            {
                Owner = ConfigOperation.Request,
                Name = PhysicalPort,
                Columns = (int)EncapsulationResult,
                Rows =
                    NagleAlgorithm
                        ? 1
                        : 0,
                Padding =
                    StrictedBaudRate
                        ? 1
                        : 0,
                Margin = BaudRate,
                Spacing = DataBits,
                Opacity = (int)Parity,
                Scale = (int)StopBits,
                Timeout = (int)FlowControl,
            },
            SendOptions.None);
    }

    public void SendPortConfigUpdate()
    {
        Log.Information(StringDecoder.GetString(1375954018) + PhysicalPort);

        device.Send(
            ChannelEvent.SerialPortConfig,
            new UserSettings()
            {
                Owner = ConfigOperation.Update,
                Name = PhysicalPort,
                Columns = (int)EncapsulationResult,
                Rows =
                    NagleAlgorithm
                        ? 1
                        : 0,
                Padding =
                    StrictedBaudRate
                        ? 1
                        : 0,
                Margin = BaudRate,
                Spacing = DataBits,
                Opacity = (int)Parity,
                Scale = (int)StopBits,
                Timeout = (int)FlowControl,
            },
            SendOptions.None);
    }

    /// <summary>
    /// Port setup sleeps and polls, so it runs on a pool thread instead of the caller's thread.
    /// </summary>
    public void QueueVirtualPortSetup()
    {
        ThreadPool.QueueUserWorkItem(_startSerialInterceptor);
    }

    /// <summary>
    /// The record is removed before the driver release, so a failed release is not retried at the
    /// next startup. Any exception is swallowed.
    /// </summary>
    public void DetachVirtualPort()
    {
        try
        {
            Log.Information(StringDecoder.GetString(1375954390) + VirtualPort);

            RemovePortRecord(VirtualPort);
            _serialPortListener.SelectPort(VirtualPort);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The order of the type checks matters if one handler type derives from another. Any handler
    /// not listed counts as Active.
    /// </summary>
    private void UpdateSerialStatus()
    {
        var currentState = CurrentState;
        if (currentState is StateTransition)
        {
            SerialStatus = SerialConnectionState.Idle;
        }
        else if (currentState is ConnectingState)
        {
            SerialStatus = SerialConnectionState.Connecting;
        }
        else
        {
            if (currentState is TransitionHandler
                || currentState is VpnStateBase
                || currentState is EnterResetState)
            {
                SerialStatus = SerialConnectionState.Virtual;
                return;
            }

            SerialStatus = SerialConnectionState.Active;
        }
    }

    /// <summary>
    /// A port counts as in use when Open throws for any reason, not just an access conflict. A port
    /// opened successfully is closed again.
    /// </summary>
    private bool IsPortInUse(
        string portName)
    {
        var isPortInUse = false;
        var serialPort = new SerialPort
        {
            PortName = portName
        };

        try
        {
            serialPort.Open();
        }
        catch (Exception ex)
        {
            Log.Error(StringDecoder.GetString(1375953931) + ex.Message);
            isPortInUse = true;
        }
        finally
        {
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }

        return isPortInUse;
    }

    private string GetBridgeAddress()
    {
        var simAddresses = device.PrivateBridgeIP;
        if (string.IsNullOrEmpty(simAddresses))
        {
            simAddresses = device.TAPIP;
        }

        if (!string.IsNullOrEmpty(simAddresses))
        {
            simAddresses = simAddresses.Split(';')[0];
            simAddresses = simAddresses.Split('|')[0];
        }

        return simAddresses;
    }

    private void AddPortRecord(
        string portName)
    {
        // The read, modify and save of the stored port list happen under one lock, so concurrent
        // add and remove calls do not overwrite each other. Both locks are per instance, not
        // shared between instances.
        lock (_portListLocker)
        {
            var portList = ConfigStore.GetInstance()
                .GetString(StringDecoder.GetString(1375954234), string.Empty)
                .Split(';')
                .ToList();
            portList.Remove(string.Empty);

            if (!portList.Contains(portName))
            {
                portList.Add(portName);
                ConfigStore.GetInstance().SetString(
                    StringDecoder.GetString(1375954234),
                    JoinPorts(portList));
                ConfigStore.GetInstance().Save();
            }
        }
    }

    private void RemovePortRecord(
        string portName)
    {
        lock (_portListLocker)
        {
            var portList = ConfigStore.GetInstance()
                .GetString(StringDecoder.GetString(1375954234), string.Empty)
                .Split(';')
                .ToList();
            portList.Remove(string.Empty);

            if (portList.Contains(portName))
            {
                portList.Remove(portName);
                ConfigStore.GetInstance().SetString(
                    StringDecoder.GetString(1375954234),
                    JoinPorts(portList));
                ConfigStore.GetInstance().Save();
            }
        }
    }

    /// <summary>
    /// Returns an empty string for null, so the finally block in cleanup can always write the list
    /// back.
    /// </summary>
    private static string JoinPorts(
        List<string> stringList)
    {
        if (stringList == null)
        {
            return string.Empty;
        }

        var strout = string.Empty;
        foreach (var member in stringList)
        {
            if (strout != string.Empty)
            {
                strout += StringDecoder.GetString(1375936272);
            }

            strout += member;
        }

        return strout;
    }

    protected override void ReleaseManagedResources()
    {
        lock (_stateLocker)
        {
            CurrentState.OnBegin();
        }

        // Waits up to 100 × 50 ms, about 5 seconds, for the state machine to reach its transition
        // state, and then continues regardless.
        for (var i = 100; i > 0 && !(CurrentState is StateTransition); i--)
        {
            Thread.Sleep(50);
        }
    }

    protected override void Dispose2(
        bool isLostSignal)
    {
        // Shutdown runs only once, and only when the signal was lost. The base disposal always
        // runs.
        if (!_isDeactivated)
        {
            if (isLostSignal)
            {
                ReleaseManagedResources();
            }
        }

        _isDeactivated = true;

        base.Dispose2(isLostSignal);
    }

    private void _startSerialInterceptor(
        object _)
    {
        Log.Information(StringDecoder.GetString(1375953969) + VirtualPort + StringDecoder.GetString(1375954012));

        // 1. Check VirtualPort whether in use
        if (SerialPort.GetPortNames().Contains(VirtualPort)
            && IsPortInUse(VirtualPort))
        {
            Log.Error(StringDecoder.GetString(1375954151) + VirtualPort + StringDecoder.GetString(1375954065));
            errorCode = ErrorCode.Offline;

            lock (_stateLocker)
            {
                CurrentState.OnComplete();
            }

            return;
        }

        // 2. Check Available IP Address
        var ipAddress = GetBridgeAddress();
        if (string.IsNullOrEmpty(ipAddress))
        {
            Log.Error(StringDecoder.GetString(1375954102));
            errorCode = ErrorCode.ServerError;

            lock (_stateLocker)
            {
                CurrentState.OnComplete();
            }

            return;
        }

        try
        {
            _serialPortListener.Install(
                new ConnectRequest()
                {
                    Role = PeerRole.Client,
                    PortName = VirtualPort,
                    Address = ipAddress,
                    Port = 7777,
                    Encapsulation = EncapsulationResult,
                    NagleAlgorithm = NagleAlgorithm ? 1 : 0,
                    StrictedBaudRate = StrictedBaudRate ? 1 : 0,
                    BaudRate = BaudRate,
                    DataBits = DataBits,
                    Parity = Parity,
                    StopBits = StopBits,
                    FlowControl = FlowControl,
                    ConfigFlags =
                        ConfigStore.GetInstance().GetInt(
                            StringDecoder.GetString(1375953789),
                            0),
                    Reserved = 0
                });
        }
        catch (Exception exception)
        {
            Log.Error(exception, StringDecoder.GetString(1375953672));

            errorCode = ErrorCode.ServerError;

            lock (_stateLocker)
            {
                CurrentState.OnComplete();
            }

            return;
        }

        // The driver can publish the new port name with a delay, so this polls up to 10 × 50 ms
        // before treating the registration as failed.
        for (var i = 10; i > 0 && !SerialPort.GetPortNames().Contains(VirtualPort); i--)
        {
            Thread.Sleep(50);
        }

        // 4. Check whether the port is registered
        if (!SerialPort.GetPortNames().Contains(VirtualPort))
        {
            // Releases the half-installed port so it is not left behind after the failure.
            _serialPortListener.SelectPort(VirtualPort);

            Log.Error(StringDecoder.GetString(1375954151) + VirtualPort + StringDecoder.GetString(1375953723));
            errorCode = ErrorCode.ServerError;

            lock (_stateLocker)
            {
                CurrentState.OnComplete();
            }

            return;
        }

        Log.Information(StringDecoder.GetString(1375953864) + VirtualPort + StringDecoder.GetString(1375953897));

        // 5. Record for unintended break off
        AddPortRecord(VirtualPort);

        lock (_stateLocker)
        {
            CurrentState.OnRetry();
        }
    }
}
