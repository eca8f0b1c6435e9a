/*
 * Declares the callback delegates, the result and mode enums and the interfaces that the shell's
 * types are written against: display viewing, the main window, connection state, update dialogs,
 * session item creation, lazily read sequences and device records. Nothing here holds state or
 * runs logic; the enums only fix the integer behind each outcome, and those integers do not mean
 * the same thing across enums.
 */
using System;
using System.Windows;
using System.Windows.Input;

internal delegate void ScriptCallback(ScreenRectUpdate update);

public delegate void ProgressHandler(TextToken token);

public delegate void ItemHandler(TextValue value);

internal delegate void VoidHandler();

internal delegate void EventHandlerRef(CursorInfo cursor);

internal delegate void BlockCallback(byte[] buffer, int offset, int count);

public delegate void VoidAction();

internal delegate void ErrorHandler(object sender, MessageEventArgs3 e);

internal delegate void ResultHandler(bool success, string message, ProxyConnection connection);

internal delegate void FileEventHandler(object sender, MessageEventArgs2 e);

internal enum ResultCode2 : int
{
    Ok = 0,
    Unauthorized = 1,
}

/// <summary>
/// Members start at 1, so 0, the default for any field of this type such as DeviceRecord.Result,
/// names no result at all.
/// </summary>
internal enum ActivationResult : int
{
    Ok = 1,
    AlreadyControlled = 2,
    GenericRefused = 3,
    AnonymousNotFound = 4,
    Unlicensed = 5,
    DomainConnectionsExceeded = 6,
    DomainUnlicensed = 7,
    DeviceNotFound = 8,
    VersionMismatch = 9,
    RuntimeUserAuthorizationNotSupported = 10,
    ExpiredOrTampered = 11,
    TemporaryError = 12,
}

/// <summary>
/// Backed by uint with eight members, 0 to 7; any other uint can still be cast to this type without
/// error.
/// </summary>
internal enum OptionMode : uint
{
    Value0 = 0u,
    Value1 = 1u,
    Value2 = 2u,
    Value3 = 3u,
    Value4 = 4u,
    Value5 = 5u,
    Value6 = 6u,
    Value7 = 7u,
}

internal enum StatusCode : int
{
    Ok = 0,
    Unauthorized = 1,
}

internal enum OperationResult : int
{
    Success = 0,
    GenericError = 1,
    Unauthorized = 2,
}

/// <summary>
/// Here 0 is AuthenticationFailed, while in OperationResult, ResultCode2 and StatusCode 0 is
/// success, so a zeroed value reads as opposite outcomes depending on the enum.
/// </summary>
internal enum AuthResult : int
{
    AuthenticationFailed = 0,
    AuthenticationSucceeded = 1,
}

public interface ILicenseService
{
    ModeKind CurrentMode();
    bool IsAvailable();
    bool IsPending();
    bool IsStopped();
    bool IsLinuxPeerToPeerMode();
}

internal interface IDisplaySource : IDisposable
{
    int DisplayWidth { get; }
    int DisplayHeight { get; }
    int DisplayDepthBytes { get; }
    string DisplayInfo { get; }
    void StartViewing();
    void StopViewing();
    ICommand ScreenshotCommand { get; }
}

internal interface IWindowProvider
{
    Window GetMainWindow();
    void OnConnectionStateChanged();
}

internal interface IConnectionState
{
    bool IsReconnecting { get; }
    bool IsOnline { get; }
    Shell.ConnectionStatus DeviceConnectionStatus { get; }
    ICommand ReconnectCommand { get; }
}

internal interface IDeviceCatalog
{
    MessageBoxHelper.UpdateChoice CreateUpdateDialog();
    MessageBoxHelper.UpdateChoice CreateAlternateDialog();
}

internal interface ISessionFactory
{
    Item3 CreateItem(RemoteDeviceSession session, IDocumentHost documentHost, IStreamHost streamHost, IDeviceChannel channel, ICryptoService cryptoService);
}

internal interface IEnumerableSource<T> : ISequence
{
    IEnumeratorSource<T> GetEnumerator();
}

internal interface IEnumeratorSource<T> : IActivatable, IRefreshable
{
    [System.Runtime.CompilerServices.SpecialName]
    T GetState();
}

internal interface IDeviceRecord
{
    Guid ID { get; set; }
    string Name { get; set; }
    int Type { get; set; }
    /// <summary>
    /// Nullable, so an unset port can be null here, unlike the plain int Port fields in
    /// SessionRecord and DeviceRecord, where an unset port reads 0.
    /// </summary>
    int? Port { get; set; }
    string GetAddress();
    void SetAddress(string address);
    string GetDescription();
    void SetDescription(string description);
    string GetToken();
    void SetToken(string token);
    Guid GetReference();
    void SetReference(Guid reference);
}
