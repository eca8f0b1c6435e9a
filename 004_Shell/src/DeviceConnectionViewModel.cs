/*
 * Drives one remote-device connection for a WPF main window and reports its progress and errors in
 * a loading dialog. A connection starts in one of two ways. ConnectAsync runs a local
 * DeviceConnector flow and builds the session itself. OpenConnectingWindowAsync fetches the user
 * over HTTP and then creates a ConnectionManager, receiving this object as its handler argument;
 * the callback methods below then resolve, open and report on sessions. The shared fields session,
 * loadingDialog, connectionChecker and isInteractive are replaced as the flow moves on, and
 * session property changes switch the window between the device and disconnected pages. Closing
 * the window unsubscribes, releases devices and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Serilog;
using Polly;
using Shell;
using Tools;

internal sealed partial class DeviceConnectionViewModel : IFileTransferService, IDocumentHost, System.ComponentModel.INotifyPropertyChanged, IAsyncSource
{
    /// <summary>
    /// Multicast list built by AddReadyHandler and RemoveReadyHandler. RaiseReady invokes it when
    /// the connector flow ends without a connected session, or when the remote user rejects the
    /// connection, or when a device record reports an error.
    /// </summary>
    private EventHandler readyHandlers;
    /// <summary>
    /// Invoked by RaiseClosed once the session reports the device connected over P2P or a local
    /// connection.
    /// </summary>
    private EventHandler closedHandlers;
    /// <summary>
    /// Set by the window Closing handler. BringMainWindowToFront checks it, so a window that is
    /// closing is not restored and raised again.
    /// </summary>
    private bool isClosing;
    private readonly Guid accountGuid;
    private string targetId;
    /// <summary>
    /// Once the user accepts a certificate, CreateTransfer returns Ignore for every later error for
    /// the rest of this instance's life.
    /// </summary>
    private bool certificateAccepted;
    private readonly Guid loginGuid;
    /// <summary>
    /// Applied in Open only when the opened session is Pro and this has a value.
    /// </summary>
    private readonly Guid? proSessionGuid;
    private ConnectionManager connectionManager;
    /// <summary>
    /// The current session. RunConnectionFlowAsync disposes it before replacing it, and Open
    /// unsubscribes from it before replacing it. Many members dereference it without a null check,
    /// so they expect a session to be set already.
    /// </summary>
    private RemoteDeviceSession session;
    private MainWindow2 mainWindow;
    private readonly string configName;
    private readonly string apiAddress;
    private readonly string clientId;
    private readonly ISessionFactory3 sessionFactory;
    /// <summary>
    /// Created by CreateLoadingDialog and set back to null once the connected page or VPN-ready
    /// state is shown. Most uses go through ?., but ScheduleWindowActivation and
    /// ActivateLoadingDialog expect it to be non-null.
    /// </summary>
    private LoadingDialog loadingDialog;
    /// <summary>
    /// Not readonly because CreateSession overwrites it with the new device's CanRemoteDesktop
    /// value, which changes which path RunConnectionFlowAsync and CreateLoadingDialog take.
    /// </summary>
    private bool isInteractive;
    private ClientOptions2 clientOptions;
    /// <summary>
    /// Rebuilt by ValidateDevice and CheckDevice for each device. The Can* properties report false
    /// while it is null.
    /// </summary>
    private DeviceConnectionChecker connectionChecker;
    private ILogConfigurator logConfigurator;
    /// <summary>
    /// Set only by ConnectAsync, so IsLocalDeviceConnectionUIPresent is true only after that call;
    /// RefreshLocalDeviceUi expects it to be set.
    /// </summary>
    private ConnectionWindowManager windowManager;
    /// <summary>
    /// Set only by ConnectAsync. RunConnectionFlowAsync does nothing while this is null.
    /// </summary>
    private DeviceConnector deviceConnector;

    public bool IsLocalDeviceConnectionUIPresent
    {
        get { return this.windowManager != null; }
    }

    /// <summary>
    /// Both helpers share the same ConfigStore instance, and the connector gets the window manager
    /// so it can drive the local connection UI. It runs the flow only after both are assigned.
    /// </summary>
    public async Task ConnectAsync(SingleInstanceGuard guard)
    {
        windowManager = new ConnectionWindowManager(this.mainWindow, ConfigStore.GetInstance());
        deviceConnector = new DeviceConnector(this.windowManager, guard, new PinnedCertificateStore(), ConfigStore.GetInstance());

        await RunConnectionFlowAsync();
    }

    /// <summary>
    /// Returns the default value of ProtocolFlagSet on every read.
    /// </summary>
    public ProtocolFlagSet ProtocolFlags
    {
        get => default;
    }

    /// <summary>
    /// Chains to the shorter constructor first, so DataContext and the window event handlers are
    /// wired before the connection parameters are stored.
    /// </summary>
    public DeviceConnectionViewModel(MainWindow2 window, string configName, string apiAddress, Guid accountGuid, string targetId, Guid loginGuid, Guid? proSessionGuid, bool isInteractive, string clientId, ISessionFactory3 sessionFactory, ILogConfigurator logConfigurator, string optionsValue, ClientOptions2 options) : this(window, clientId, sessionFactory, logConfigurator, optionsValue, options)
    {
        this.configName = configName;
        this.apiAddress = apiAddress;
        this.accountGuid = accountGuid;
        this.targetId = targetId;
        this.loginGuid = loginGuid;
        this.isInteractive = isInteractive;
        this.proSessionGuid = proSessionGuid;
    }

    /// <summary>
    /// Initialized explicitly because PageKind.Device is 1 and Disconnected is 0, so the default
    /// field value would be Disconnected.
    /// </summary>
    private PageKind currentPage = PageKind.Device;

    /// <summary>
    /// Options are initialized from optionsValue before they are stored. Setting DataContext makes
    /// window bindings resolve against this object, and the Closing and Closed handlers tie the
    /// session's teardown to the window's life.
    /// </summary>
    public DeviceConnectionViewModel(MainWindow2 window, string clientId, ISessionFactory3 sessionFactory, ILogConfigurator logConfigurator, string optionsValue, ClientOptions2 options)
    {
        mainWindow = window;
        this.clientId = clientId;
        this.sessionFactory = sessionFactory;
        this.logConfigurator = logConfigurator;
        options.Initialize(optionsValue);
        clientOptions = options;

        window.DataContext = this;
        window.Closing += (sender, args) =>
        {
            isClosing = true;

            // Copied into a local so that a session replaced during the handler does not change
            // which session gets the end comment.
            var closingSession = session;
            if (closingSession != null)
            {
                if (closingSession.ConnectionEndCommentEnabled)
                {
                    // Queued with BeginInvoke rather than run inline, so the dialog closes on a
                    // later dispatcher pass while SendEndComment shows its modal prompt.
                    AppBootstrapper.MainWindow.Dispatcher.BeginInvoke(CloseLoadingDialog);
                    SendEndComment(closingSession);
                }
            }
        };

        window.Closed += OnWindowClosed;
    }

    public PageKind CurrentPage
    {
        get
        {
            return currentPage;
        }
        // Notifications go out only on a real change. Both derived booleans are raised too,
        // because their values come from CurrentPage and the bindings would otherwise stay stale.
        set
        {
            if (currentPage != value)
            {
                currentPage = value;
                RaisePropertyChanged("CurrentPage");
                RaisePropertyChanged(nameof(ShowDevicePage));
                RaisePropertyChanged(nameof(ShowDisconnectedPage));
            }
        }
    }

    public bool ShowDevicePage => CurrentPage == PageKind.Device;
    public bool ShowDisconnectedPage => CurrentPage == PageKind.Disconnected;

    public string DeviceName
    {
        get
        {
            // Falls back to the localized NoName text both when there is no session and when the
            // name is null or empty.
            var name = session?.EditableName;
            if (!String.IsNullOrEmpty(name))
            {
                return name;
            }

            return LocalizationResources.LocalizationResources_Global.NoName;
        }
    }

    /// <summary>
    /// Each Can* flag is false while session, its DeviceInfo or connectionChecker is still null, so
    /// bindings are safe to read before a device is known.
    /// </summary>
    public bool CanRebootCurrentDevice => session?.DeviceInfo?.CanReboot ?? false;
    public bool CanRemoteDesktop => connectionChecker?.HasRemoteDesktop() ?? false;
    public bool CanProcesses => connectionChecker?.HasProcesses() ?? false;
    public bool CanExplorer => connectionChecker?.HasFileTransfer() ?? false;
    public bool CanOnlyChat => connectionChecker?.HasChatOnly() ?? false;
    public bool CanConnection => connectionChecker?.HasVpn() ?? false;

    #region "Connection"

    /// <summary>
    /// Awaits the connector's outcome. Any outcome that is not a ConnectedSession raises Ready and
    /// returns; a StoppedOutcome also closes the main window. A connected outcome replaces the
    /// session. On the non-interactive path, a missing VPN capability or a non-empty status message
    /// shows the error in the loading dialog and returns early, leaving DeviceConnectionStatus
    /// untouched.
    /// </summary>
    private async Task RunConnectionFlowAsync()
    {
        if (deviceConnector == null)
        {
            return;
        }

        var outcome = await deviceConnector.RunAsync();
        if (!(outcome is DeviceConnector.ConnectionOutcome.ConnectedSession connected))
        {
            RaiseReady();
            if (outcome is DeviceConnector.ConnectionOutcome.StoppedOutcome)
            {
                CloseMainWindow();
            }

            return;
        }

        session?.Dispose();
        session = CreateSession(connected, deviceConnector);
        // isInteractive was just reassigned inside CreateSession, so this test uses the newly
        // connected device's capability and not the constructor value.
        if (!isInteractive)
        {
            loadingDialog = CreateLoadingDialog(session);
            loadingDialog.Show();
            if (!session.DeviceInfo.CanVPN)
            {
                loadingDialog.SetTitleAndError(LocalizationResources.LocalizationResources_DeviceConnection.ConnectionToDeviceFailed, LocalizationResources.LocalizationResources_DeviceConnection.NoCapabilities);
                return;
            }

            var statusMessage = ConnectionStatusMessages.GetConnectionStatusMessage(session);
            if (!string.IsNullOrEmpty(statusMessage))
            {
                loadingDialog.SetTitleAndError(LocalizationResources.LocalizationResources_DeviceConnection.ConnectionToDeviceFailed, statusMessage);
                return;
            }
        }

        // Reached directly on the interactive path, and on the non-interactive path only after
        // both checks pass.
        session.DeviceConnectionStatus = ConnectionStatus.Connected;
    }

    /// <summary>
    /// The HTTP client is stored on clientOptions before ConfigFactory.CreateConfig receives those
    /// options. Inside the dialog operation, the user lookup is retried. If no user comes back, an
    /// error is shown and the application shuts down through the dispatcher. Otherwise the username
    /// is set and the connection manager is created and connected to targetId.
    /// </summary>
    public async Task OpenConnectingWindowAsync()
    {
        loadingDialog = CreateLoadingDialog(session);

        var client = new HttpToolClient(apiAddress, clientId, sessionFactory);
        clientOptions.ManagementApi = client;
        loadingDialog.ShowWithOperation(async () =>
        {
            var user = await GetUserAsync(client, targetId);
            if (user == null)
            {
                AppBootstrapper.ShowError(LocalizationResources.LocalizationResources_DeviceConnection.DeviceConnectionError_GetUserInfoFailed);
                AppBootstrapper.MainWindow.Dispatcher.Invoke(Application.Current.Shutdown);
                return;
            }

            mainWindow.Username = user?.Username ?? string.Empty;

            // Passes this view model as the first argument and reuses the sessionFactory and
            // options given at construction.
            connectionManager = ConfigFactory.CreateConfig(this, this.configName, this.sessionFactory, false, clientOptions);
            connectionManager.Connect(this.targetId, false);

            await Task.CompletedTask;
        });

        await Task.CompletedTask;
    }

    /// <summary>
    /// Stays true until a connected page or VPN-ready state nulls the dialog.
    /// </summary>
    public bool IsNotificationWindowPresent => loadingDialog != null;

    /// <summary>
    /// Activation is queued on the dialog's own dispatcher, so this returns at once. loadingDialog
    /// must exist when the queued call runs.
    /// </summary>
    public void ScheduleWindowActivation()
    {
        loadingDialog.Dispatcher.BeginInvoke(ActivateLoadingDialog);
    }

    public void RefreshLocalDeviceUi()
    {
        windowManager.Reset();
    }

    #endregion

    #region Message Handler

    /// <summary>
    /// Handles a certificate or SSL error. None, or any error after an earlier acceptance, returns
    /// Ignore. Otherwise it disconnects first, then picks the log reason and messages for the error
    /// kind, shows the short message in the dialog and logs the reason. Errors that go to the
    /// default branch are rejected without asking. The other kinds ask the user, who can accept the
    /// certificate.
    /// </summary>
    public HandlerResult CreateTransfer(ConnectionError error)
    {
        if (error == ConnectionError.None || certificateAccepted)
        {
            return HandlerResult.Ignore;
        }

        // Disconnects before any prompt, passing whether the last connection was interactive.
        connectionManager.Disconnect(connectionManager.IsLastConnectionInteractive);

        string shortMessage;
        string reason;
        string extendedMessage;

        bool canAccept = true;
        switch (error)
        {
        case ConnectionError.ExpiredCertificate:
            reason = StringDecoder.GetString(1375948663);
            shortMessage = LocalizationResources.LocalizationResources_DeviceConnection.ExpiredSSLCertificate_Short;
            // The extended text is formatted with the current local time.
            extendedMessage = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.ExpiredSSLCertificate_Extended, System.DateTime.Now);
            break;

        case ConnectionError.VerifyCertificateChainFailed:
        case ConnectionError.InvalidCertificate:
        case ConnectionError.InvalidCertificate_NoTrustedStore:
            reason = StringDecoder.GetString(1375948553);
            shortMessage = LocalizationResources.LocalizationResources_DeviceConnection.InvalidSSLCertificate_Short;
            extendedMessage = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.InvalidSSLCertificate_Extended, AppBootstrapper.ErrorCaption);
            break;

        case ConnectionError.SslInitializationFailure:
        default:
            reason = StringDecoder.GetString(1375948587);
            shortMessage = LocalizationResources.LocalizationResources_DeviceConnection.SSLConnectionGenericError_Short;
            // The numeric value of the error is placed in the text. For example, an enum value of
            // 7 appears as 7.
            extendedMessage = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SSLConnectionGenericError_Extended, (int)error);
            // Only this branch clears canAccept, so SSL initialization failures and unknown codes
            // never offer the accept prompt.
            canAccept = false;
            break;
        }

        loadingDialog.SetTitleAndError(LocalizationResources.LocalizationResources_DeviceConnection.SSLConnectionError, shortMessage);
        Log.Logger.Error("SSL connection failure: " + reason);

        if (!canAccept)
        {
            return HandlerResult.RejectCertificate;
        }

        // Blocks on a Yes/No box. The stored answer makes every later call return Ignore once the
        // user has answered Yes.
        certificateAccepted = MessageBoxHelper.ShowYesNo(extendedMessage, shortMessage, MessageKind.Error, false, string.Empty, string.Empty) == MessageBoxResult.Yes;
        if (certificateAccepted)
        {
            return HandlerResult.AcceptCertificate;
        }

        return HandlerResult.RejectCertificate;
    }

    public void StartTransfer(string value)
    {
    }

    public void CancelTransfer()
    {
    }

    /// <summary>
    /// Sets the remote desktop encoding from configuration before sending the login request, so the
    /// request goes out with the chosen encoding. The request carries the bytes of loginGuid.
    /// LoadAsync calls this for non-local connections.
    /// </summary>
    public void PauseTransfer()
    {
        connectionManager.RemoteDesktopEncoding = GetRemoteDesktopEncoding();

        connectionManager.SendLoginRequest(this.loginGuid.ToByteArray(), null, null, true);
    }

    /// <summary>
    /// Both accepted codes return silently. Any other code shows AuthenticationFailed, and the
    /// code's name is appended to the log text. attempts is not read.
    /// </summary>
    public void RetryTransfer(LoginResponseCode code, int attempts)
    {
        if (code == LoginResponseCode.Accepted || code == LoginResponseCode.AcceptedAnonymous)
        {
            return;
        }

        var message = LocalizationResources.LocalizationResources_DeviceConnection.AuthenticationFailed;
        var logMessage = $"{StringDecoder.GetString(1375948772)}{code}";
        var title = string.Empty;
        ShowConnectionError(message, logMessage, title);
    }

    /// <summary>
    /// Auto-reset and created unsignaled. SendEndComment waits on it for at most 5000 ms.
    /// </summary>
    private AutoResetEvent commentSentEvent = new AutoResetEvent(false);

    public void EnqueueTransfer(FrameData frame)
    {
    }

    /// <summary>
    /// Dispatcher.Invoke runs synchronously, so result is assigned on the UI thread before it is
    /// returned. The DeviceInfo is built from the record and marked online. Validation failures
    /// only show an error. The session is returned even when TryCreateSession reports false.
    /// </summary>
    public RemoteDeviceSession ResolveTransfer(DeviceRecord record)
    {
        RemoteDeviceSession result = null;
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            var info = new Tools.DeviceInfo(connectionManager, clientOptions.GetPreferences());
            info.UpdateFrom(record);
            info.IsOnline = true;

            ValidateDevice(info);

            TryCreateSession(record.ConnectionId, out result, info);
        });

        return result;
    }

    /// <summary>
    /// The session object is always created and handed out through result. The bool only says
    /// whether the bridge-address check passed and the feature window was added.
    /// </summary>
    private bool TryCreateSession(int connectionId, out RemoteDeviceSession result, Tools.DeviceInfo info)
    {
        result = new RemoteDeviceSession(info, connectionManager, this, connectionId, clientOptions);
        // This reads the bridge address of the new result. The result is handed out even when this
        // returns false, just without the feature window.
        if (!isInteractive && result.PrivateBridgeIP.Length == 0)
        {
            var message = StringDecoder.GetString(1375948678);
            ShowConnectionError(message, message, StringDecoder.GetString(1375948295));

            return false;
        }

        result.RemoteFeatures.AddFeature(new FeatureWindow());

        return true;
    }

    private void ValidateDevice(Tools.DeviceInfo info)
    {
        // Replaces any earlier checker, so the Can* properties then reflect this device.
        connectionChecker = new DeviceConnectionChecker(info, isInteractive);
        if (!connectionChecker.TryValidateConnection(out var error))
        {
            // The dialog text joins title and message with a comma, and the detail goes only to
            // the log. The early return ends only this method; callers go on regardless.
            ShowConnectionError($"{error.GetTitle()}, {error.GetMessage()}", error.GetDetail(), string.Empty);
            return;
        }
    }

    public void RemoveTransfer(RemoteDeviceSession deviceSession)
    {
    }

    /// <summary>
    /// Called when the remote user rejects the connection. The device name part of the log text is
    /// included only when the name is non-empty.
    /// </summary>
    public void UpdateTransfer(RemoteDeviceSession deviceSession)
    {
        RaiseReady();

        var deviceText = string.IsNullOrEmpty(deviceSession.DeviceName) ? string.Empty : StringDecoder.GetString(1375948326) + deviceSession.DeviceName + StringDecoder.GetString(1375931748);
        var logMessage = StringDecoder.GetString(1375948335) + deviceText + StringDecoder.GetString(1375948502);
        ShowConnectionError(LocalizationResources.LocalizationResources_DeviceConnection.ConnectionRejectedByRemoteUser, logMessage, string.Empty);
    }

    /// <summary>
    /// Ready is raised before the error is shown. The user-facing text comes from the record, and
    /// the log text adds record.Result.
    /// </summary>
    public void ValidateTransfer(DeviceRecord record)
    {
        RaiseReady();

        var message = DeviceConnectionMessages.GetConnectionErrorMessage(record);
        ShowConnectionError(message, $"{StringDecoder.GetString(1375948538)}{record.Result}", string.Empty);
    }

    /// <summary>
    /// Unsubscribes from the previous session before replacing it, so its events no longer reach
    /// this handler. A Pro session takes proSessionGuid when one was given. After the window is
    /// told about the device and the handlers are attached, seven property-changed notifications
    /// let bindings re-read values that depend on the session.
    /// </summary>
    public void Open(RemoteDeviceSession deviceSession)
    {
        UnsubscribeSession();
        session = deviceSession;
        if (session.IsPro)
        {
            if (proSessionGuid.HasValue)
            {
                session.sessionGuid = proSessionGuid.Value;
            }
        }

        mainWindow.OnDeviceConnected(session);
        session.PropertyChanged += OnSessionPropertyChanged;
        session.VpnInitiator.PropertyChanged += OnVpnPropertyChanged;

        RaisePropertyChanged(StringDecoder.GetString(1375940141));
        RaisePropertyChanged(StringDecoder.GetString(1375948468));
        RaisePropertyChanged(StringDecoder.GetString(1375948105));
        RaisePropertyChanged(StringDecoder.GetString(1375948128));
        RaisePropertyChanged(StringDecoder.GetString(1375948158));
        RaisePropertyChanged(StringDecoder.GetString(1375948045));
        RaisePropertyChanged(StringDecoder.GetString(1375948059));
    }

    /// <summary>
    /// Asks whether to restart the device, showing the name or the NoName fallback. Returns true
    /// only when the user answers Yes.
    /// </summary>
    public bool IsDirty()
    {
        var name = string.IsNullOrEmpty(session.EditableName) ? LocalizationResources.LocalizationResources_Global.NoName : session.EditableName;
        return MessageBoxHelper.ShowYesNo(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.DoYouWantToRestartDevice, name), LocalizationResources.LocalizationResources_Global.Restart_Question, MessageKind.Warning, true, string.Empty, string.Empty) == MessageBoxResult.Yes;
    }

    public void Detach()
    {
    }

    /// <summary>
    /// Shows DeviceInfoDialog modally on the UI thread. Invoke blocks the caller until the dialog
    /// closes.
    /// </summary>
    public void Navigate(string message, bool flag)
    {
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            new DeviceInfoDialog(session, flag, message).ShowDialog();
        });
    }

    /// <summary>
    /// Shows the VPN failure under the VPN title; the log text appends the target value.
    /// </summary>
    public void Attach(AttachTarget target)
    {
        var message = VpnErrorMessages.GetVpnErrorMessage(target);
        ShowConnectionError(message, $"{StringDecoder.GetString(1375948087)}{target}", LocalizationResources.LocalizationResources_DeviceConnection.VPNConnectionFailedTitle);
    }

    /// <summary>
    /// Turns a file-transfer state, and for Failed the failure reason, into a localized status
    /// line. Most formats take localPath and remotePath. DirectoryDoesNotExists uses only
    /// localPath. Any state or failure kind not listed leaves log as an empty string, which is
    /// still written and so clears the previous text.
    /// </summary>
    public void Insert(RemoteDeviceSession.DocumentRefVariant state, InsertPosition failure, string remotePath, string localPath)
    {
        var log = string.Empty;

        switch (state)
        {
        case RemoteDeviceSession.DocumentRefVariant.Deleted:
            log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_DeletedFile, localPath, remotePath);
            break;
        case RemoteDeviceSession.DocumentRefVariant.DeletedFolder:
            log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_DeletedFolder, localPath, remotePath);
            break;
        case RemoteDeviceSession.DocumentRefVariant.Completed:
            log = LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_Completed;
            break;
        case RemoteDeviceSession.DocumentRefVariant.CreatingFolder:
            log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CreatingFolder, localPath, remotePath);
            break;
        case RemoteDeviceSession.DocumentRefVariant.Transferring:
            log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_Transferring, localPath, remotePath);
            break;
        case RemoteDeviceSession.DocumentRefVariant.Aborted:
            log = LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_Aborted;
            break;
        case RemoteDeviceSession.DocumentRefVariant.Failed:
            switch (failure)
            {
            case InsertPosition.DeleteFileFailed:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotDeleteFile, localPath, remotePath);
                break;
            case InsertPosition.DeleteDirectoryFailed:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotDeleteDirectory, localPath, remotePath);
                break;
            case InsertPosition.AccessDirectoryError:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotAccessDirectory, localPath, remotePath);
                break;
            case InsertPosition.CreateDirectoryFailed:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotCreateDirectory, localPath, remotePath);
                break;
            case InsertPosition.DirectoryExists:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_DirectoryAlreadyExists, localPath, remotePath);
                break;
            case InsertPosition.ReadFileFailed:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotReadFile, localPath, remotePath);
                break;
            case InsertPosition.WriteFileFailed:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotWrite, localPath, remotePath);
                break;
            case InsertPosition.FileExists:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotOverwrite, localPath, remotePath);
                break;
            case InsertPosition.DirectoryDoesNotExists:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_DirectoryDoesNotExist, localPath);
                break;
            case InsertPosition.RenameDirectoryFailed:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotRename, localPath, remotePath);
                break;
            case InsertPosition.CreateDirectoryAccessDenied:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotCreateDirectoryForUnauthorizedAccess, localPath, remotePath);
                break;
            case InsertPosition.WriteFileAccessDenied:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotWriteForUnauthorizedAccess, localPath, remotePath);
                break;
            case InsertPosition.FileExistsAccessDenied:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotOverwriteForUnauthorizedAccess, localPath, remotePath);
                break;
            case InsertPosition.RenameDirectoryAccessDenied:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotRenameForUnauthorizedAccess, localPath, remotePath);
                break;
            case InsertPosition.DeleteFileAccessDenied:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotDeleteFileForUnauthorizedAccess, localPath, remotePath);
                break;
            case InsertPosition.DeleteDirectoryAccessDenied:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotDeleteDirectoryForUnauthorizedAccess, localPath, remotePath);
                break;
            case InsertPosition.ReadFileAccessDenied:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotReadFileForUnauthorizedAccess, localPath, remotePath);
                break;
            case InsertPosition.AccessDirectoryAccessDenied:
                log = string.Format(LocalizationResources.LocalizationResources_DeviceConnection.SendFileResult_CannotAccessDirectoryForUnauthorizedAccess, localPath, remotePath);
                break;
            }
            break;
        }

        // The status line is not written while device logs are being transferred.
        if (!session.IsTransferingDeviceLogs)
        {
            session.FileExchangeLog = log;
        }
    }

    public void Bind(SessionHandle handle)
    {
    }

    public void Track(Pairing pairing)
    {
    }

    public void Register(StringRecord record)
    {
    }

    public void Dispatch(TextValue2 value)
    {
    }

    public void Flush()
    {
    }

    public void Reload()
    {
    }

    public void AddFiles(IReadOnlyCollection<FileItem> files)
    {
    }

    public void Remove(string value)
    {
    }

    /// <summary>
    /// Runs on the UI thread after a device-log download. On Yes it opens the Desktop folder
    /// through the shell. It returns quietly if the user declines or if the folder does not exist.
    /// </summary>
    public void Select(string fileName)
    {
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            if (MessageBoxHelper.ShowYesNo(string.Format(LocalizationResources.LocalizationResources_DeviceConnection.TheFileHasBeenDownloaded, fileName), LocalizationResources.LocalizationResources_DeviceConnection.ExportDeviceLogs, MessageKind.Information, false, LocalizationResources.LocalizationResources_DeviceConnection.OpenFolder, LocalizationResources.LocalizationResources_Global.Close) != MessageBoxResult.Yes)
            {
                return;
            }

            // Built by joining the user-profile path with Desktop, so only that subfolder is
            // opened.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Desktop");
            if (!Directory.Exists(folder))
            {
                return;
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = folder,
                UseShellExecute = true,
            });
        });
    }

    /// <summary>
    /// Does nothing when there is no session. Open and OnWindowClosed call it before the session is
    /// replaced or released.
    /// </summary>
    private void UnsubscribeSession()
    {
        if (session != null)
        {
            session.PropertyChanged -= OnSessionPropertyChanged;
            session.VpnInitiator.PropertyChanged -= OnVpnPropertyChanged;
        }
    }

    #endregion

    #region INotifyPropertyChanged Members

    public void AddReadyHandler(EventHandler handler)
    {
        // Delegate.Combine appends to the list, and Delegate.Remove drops the last matching entry
        // or leaves the list unchanged if the handler is absent.
        readyHandlers = (EventHandler)Delegate.Combine(readyHandlers, handler);
    }

    public void RemoveReadyHandler(EventHandler handler)
    {
        readyHandlers = (EventHandler)Delegate.Remove(readyHandlers, handler);
    }

    public void AddClosedHandler(EventHandler handler)
    {
        closedHandlers = (EventHandler)Delegate.Combine(closedHandlers, handler);
    }

    public void RemoveClosedHandler(EventHandler handler)
    {
        closedHandlers = (EventHandler)Delegate.Remove(closedHandlers, handler);
    }

    /// <summary>
    /// Expects session to be set. For a local connection the connector flow runs again. Otherwise
    /// PauseTransfer sends a new login request through the connection manager.
    /// </summary>
    public async Task LoadAsync()
    {
        if (session.PlatformContext.GetConnectionInfo().IsLocalConnection)
        {
            await RunConnectionFlowAsync();
        }
        else
        {
            PauseTransfer();
        }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    private void RaiseReady()
    {
        this.readyHandlers?.Invoke(this, System.EventArgs.Empty);
    }

    private void RaiseClosed()
    {
        this.closedHandlers?.Invoke(this, System.EventArgs.Empty);
    }

    #endregion

    #region Connection Management

    /// <summary>
    /// Reacts only to the connected, P2P and waiting flags. When the device is connected over P2P
    /// or a local link, Closed is raised. An interactive session shows the page chosen by the
    /// checker's block reason and closes the dialog. A non-interactive session starts the VPN only
    /// for remote-access VPN devices with useCompression set. This branch wins even when the change
    /// was to IsDeviceWaiting.
    /// </summary>
    private void OnSessionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (args.PropertyName != nameof(session.IsDeviceConnected) && args.PropertyName != nameof(session.IsP2PConnected) && args.PropertyName != nameof(session.IsDeviceWaiting))
        {
            return;
        }

        if (session.IsDeviceConnected && (session.IsP2PConnected || session.PlatformContext.GetConnectionInfo().IsLocalConnection))
        {
            RaiseClosed();

            if (isInteractive)
            {
                ShowConnectedPage(connectionChecker.GetBlockReason());
                loadingDialog?.CloseOnDispatcher();
                loadingDialog = null;
                return;
            }

            if (session.DeviceInfo.IsRemoteAccessVPN && session.useCompression)
            {
                OnVpnStarting();
                session.VpnInitiator.Start();
                return;
            }

            return;
        }

        // Changes only the dialog text: the waiting-for-authorization message while waiting, and
        // the connecting message otherwise.
        if (args.PropertyName == nameof(session.IsDeviceWaiting))
        {
            var message = session.IsDeviceWaiting ? LocalizationResources.LocalizationResources_DeviceConnection.WaitingForUserAuthorization : LocalizationResources.LocalizationResources_DeviceConnection.ConnectingToRemoteDevice;
            loadingDialog?.SetInfoMessage(message);
            return;
        }

        // Reached for connected or P2P changes that did not complete a connection. The
        // disconnected page is shown only when the session says the device is disconnected.
        if (session.IsDeviceDisconnected)
        {
            Log.Logger.Error($"Remote device disconnected (cnl.IsDeviceDisconnected).");

            ShowDisconnectedPageOnUi();
        }
    }

    /// <summary>
    /// Runs synchronously on the UI thread. The page is set before the panel switch, so the device
    /// page is visible when the panel changes.
    /// </summary>
    private void ShowConnectedPage(MainWindow2.PanelKind panel)
    {
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            CurrentPage = PageKind.Device;
            mainWindow.SwitchPanel(panel);

            BringMainWindowToFront();
        });
    }

    private void ShowDisconnectedPageOnUi()
    {
        AppBootstrapper.MainWindow.Dispatcher.Invoke(ShowDisconnectedPanel);
    }

    #endregion

    #region VPN

    /// <summary>
    /// Only when the disconnected page is showing does it switch back to the device-info panel, so
    /// a restarted VPN shows the device again.
    /// </summary>
    private void OnVpnStarting()
    {
        if (CurrentPage == PageKind.Disconnected)
        {
            ShowConnectedPage(MainWindow2.PanelKind.DeviceInfo);
        }
    }

    /// <summary>
    /// Ignores every property except vpnStatus and marshals the update to the UI thread, because it
    /// touches the dialog and the window.
    /// </summary>
    private void OnVpnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (args.PropertyName != nameof(session.VpnInitiator.vpnStatus))
        {
            return;
        }

        AppBootstrapper.MainWindow.Dispatcher.Invoke(UpdateVpnStatus);
    }

    private void UpdateVpnStatus()
    {
        // Error shows the mapped message for a non-zero code and the generic text for zero.
        // VpnNetworkReady shows the device page and closes the dialog. VpnConnecting updates the
        // info line. Any other status changes nothing.
        switch (session.VpnInitiator.vpnStatus)
        {
        case VpnStatus.Error:
            {
                if (session.VpnInitiator.ErrorCode != 0)
                {
                    loadingDialog?.SetTitleAndError(LocalizationResources.LocalizationResources_DeviceConnection.VPNConnectionFailed, VpnErrorMessages2.GetErrorMessage(session.VpnInitiator.ErrorCode));
                }
                else
                {
                    loadingDialog?.SetTitleAndError(LocalizationResources.LocalizationResources_DeviceConnection.VPNConnectionFailed, LocalizationResources.LocalizationResources_DeviceConnection.GenericError);
                }
            }
            break;

        case VpnStatus.VpnNetworkReady:
            {
                ShowConnectedPage(MainWindow2.PanelKind.DeviceInfo);

                loadingDialog?.CloseOnDispatcher();
                loadingDialog = null;
            }
            break;
        case VpnStatus.VpnConnecting:
            loadingDialog?.SetInfoMessage(LocalizationResources.LocalizationResources_DeviceConnection.ConnectingVPN);
            break;
        }
    }
    #endregion

    /// <summary>
    /// Does nothing when there is no dialog or it is hidden. The field is not cleared here.
    /// </summary>
    private void CloseLoadingDialog()
    {
        if (loadingDialog == null || !loadingDialog.IsVisible)
        {
            return;
        }

        loadingDialog.Close();
    }

    private void ActivateLoadingDialog()
    {
        var dialog = loadingDialog;
        // A minimized or hidden dialog is shown and set to Normal first, because activating it in
        // that state would not bring it into view.
        if (dialog.WindowState == WindowState.Minimized || dialog.Visibility != Visibility.Visible)
        {
            dialog.Show();
            dialog.WindowState = WindowState.Normal;
        }

        dialog.Activate();
        // Setting Topmost to true and then false lifts the dialog above other windows without
        // leaving it pinned on top.
        dialog.Topmost = true;
        dialog.Topmost = false;
        dialog.Focus();
    }

    /// <summary>
    /// A local connection gets an AlwaysOnlineStatus toolbar; any other connection gets a device
    /// view model for the session. Any open feature window is closed so it does not outlive the
    /// connection.
    /// </summary>
    private void ShowDisconnectedPanel()
    {
        if (session.PlatformContext.GetConnectionInfo().IsLocalConnection)
        {
            mainWindow.SetToolbarDataContext(new AlwaysOnlineStatus(this));
        }
        else
        {
            mainWindow.SetToolbarDataContext(new DeviceViewModel2(session, this));
        }

        CurrentPage = PageKind.Disconnected;

        var featureWindow = (FeatureWindow)session.RemoteFeatures.GetFeature();
        if (featureWindow?.GetWindow() != null)
        {
            featureWindow.CloseWindow();
        }
    }

    private void BringMainWindowToFront()
    {
        if (isClosing)
        {
            return;
        }

        // Restores a minimized window before bringing it to the front.
        mainWindow.WindowState = WindowState.Normal;
        WindowActivator.BringToFront(mainWindow);
    }

    private void CloseMainWindow()
    {
        AppBootstrapper.MainWindow.Close();
    }

    private RemoteDeviceSession CreateSession(DeviceConnector.ConnectionOutcome.ConnectedSession connected, DeviceConnector connector)
    {
        var displayName = connected.GetHost() == connected.GetAddress().ToString() ? connected.GetHost() : $"{connected.GetHost()}{StringDecoder.GetString(1375951796)}{connected.GetAddress()}{StringDecoder.GetString(1375942423)}";

        var info = new Tools.DeviceInfo(connected.GetProfile().GetName(), connected.GetProfile().GetId(), connected.GetProfile().GetFeatures(), displayName, clientOptions.GetPreferences());

        isInteractive = info.CanRemoteDesktop;

        mainWindow.Username = connected.GetProfile().GetChannel().GetRemoteEndPoint().Address.ToString();
        logConfigurator.Configure(LogConfiguration.ConfigureFileLogging(AppBootstrapper.LogDirectory + "\\" + connected.GetAddress().ToString()));

        CheckDevice(info);

        var newSession = OpenLanSession(connected, connector, info, this, clientOptions);

        newSession.RemoteFeatures.AddFeature(new FeatureWindow());

        return newSession;
    }

    /// <summary>
    /// Called from the window Closing handler. A modal prompt collects the comment, which is sent
    /// with a pairing request. The thread then blocks for up to 5 seconds waiting for
    /// commentSentEvent. connectionManager must be set here.
    /// </summary>
    private void SendEndComment(RemoteDeviceSession deviceSession)
    {
        var dialog = new InputPromptWindow();
        dialog.ShowDialog();

        connectionManager.SendPairingRequest(deviceSession.DeviceInfo.GUID, deviceSession.ConnectionID, dialog.InputBox.Text);
        commentSentEvent.WaitOne(5000);
    }

    /// <summary>
    /// A null user counts as a failure. WaitAndRetryAsync(3) gives up to four calls with one second
    /// between them, about three seconds of waiting in all. When every call returns null, the final
    /// null is returned. GetUser runs synchronously inside Task.FromResult, and the policy does not
    /// catch exceptions it throws.
    /// </summary>
    private static async Task<Tools.User.User> GetUserAsync(HttpToolClient client, string userId)
    {
        var holder = new ServiceHolder(client);
        return await Policy.HandleResult<Tools.User.User>(user =>
        {
            return user == null;
        }).WaitAndRetryAsync(3, attempt =>
        {
            return TimeSpan.FromSeconds(1);
        }).ExecuteAsync(() => Task.FromResult(holder.GetUser(userId)));
    }

    /// <summary>
    /// Without a connection manager the session is disposed directly; with one, the manager removes
    /// all devices. The application shuts down in either case.
    /// </summary>
    private void OnWindowClosed(object sender, System.EventArgs args)
    {
        UnsubscribeSession();

        if (connectionManager == null)
        {
            session?.Dispose();
        }
        else
        {
            connectionManager.RemoveAllDevices();
        }

        AppBootstrapper.MainWindow.Dispatcher.Invoke(Application.Current.Shutdown);
    }

    private static uint GetRemoteDesktopEncoding()
    {
        // Maps the stored quality setting to an encoding value. 0 gives 2, 1 gives 65538, and any
        // other value, including the default of 2 when the key is missing, gives 1.
        var quality = ConfigStore.GetInstance().GetInt(StringDecoder.GetString(1375950849), 2);
        switch (quality)
        {
        case 0:
            return 2u;
        case 1:
            return 65538u;
        }

        return 1u;
    }

    /// <summary>
    /// Same check as ValidateDevice, used on the LAN path from CreateSession; a failure is shown
    /// but the session is still opened.
    /// </summary>
    private void CheckDevice(Tools.DeviceInfo info)
    {
        connectionChecker = new DeviceConnectionChecker(info, isInteractive);
        if (!connectionChecker.TryValidateConnection(out var error))
        {
            ShowConnectionError($"{error.GetTitle()}, {error.GetMessage()}", error.GetDetail(), string.Empty);
        }
    }

    /// <summary>
    /// The title depends on isInteractive at creation time, so a dialog made before CreateSession
    /// reassigns it keeps the earlier choice. The primary button closes only after the main window
    /// confirms; the secondary button closes at once.
    /// </summary>
    private LoadingDialog CreateLoadingDialog(RemoteDeviceSession deviceSession)
    {
        var dialog = new LoadingDialog(isInteractive ? LocalizationResources.LocalizationResources_DeviceConnection.InteractiveAccessTools : LocalizationResources.LocalizationResources_Global.VPN, LocalizationResources.LocalizationResources_DeviceConnection.ConnectingToRemoteDevice, deviceSession);
        dialog.AddPrimaryClicked(this.OnPrimaryClicked);
        dialog.AddSecondaryClicked((sender, args) => CloseMainWindow());

        return dialog;
    }

    private void OnPrimaryClicked(object sender, System.EventArgs args)
    {
        if (AppBootstrapper.MainWindow.ConfirmClose())
        {
            CloseMainWindow();
        }
    }

    /// <summary>
    /// Runs synchronously on the UI thread. An empty title becomes ConnectionToDeviceFailed. The
    /// message reaches the dialog only when it is not blank and a dialog exists, and the log line
    /// is written only when it is not blank.
    /// </summary>
    private void ShowConnectionError(string message, string logMessage, string title)
    {
        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            if (String.IsNullOrEmpty(title))
            {
                title = LocalizationResources.LocalizationResources_DeviceConnection.ConnectionToDeviceFailed;
            }

            if (!String.IsNullOrWhiteSpace(message))
            {
                loadingDialog?.SetTitleAndError(title, message);
            }

            if (!String.IsNullOrWhiteSpace(logMessage))
            {
                Log.Logger.Error(logMessage);
            }
        });
    }

    /// <summary>
    /// Disconnected is 0, so it is the enum's default value; Device is 1.
    /// </summary>
    public enum PageKind
    {
        Device = 1,
        Disconnected = 0,
    }
}
