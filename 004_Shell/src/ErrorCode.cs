/// <summary>
/// Why a virtual serial port session failed. SerialPortConnection's two names (Offline for a local
/// port already taken, ServerError for a local setup that failed) stand for the base's values.
/// </summary>
internal enum ErrorCode
{
    NoError,
    LocalPortInUse,
    RemotePortInUse,
    ConnectToLocalPortFailed,
    ConnectToRemotePortFailed,
    Hub4ComDirectoryNotFound,
    Unauthorized,
    Offline = LocalPortInUse,
    ServerError = ConnectToLocalPortFailed,
}
