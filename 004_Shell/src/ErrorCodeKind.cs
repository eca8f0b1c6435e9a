/// <summary>Why a VPN connection attempt failed (None while it has not).</summary>
internal enum ErrorCodeKind
{
    None,
    VirtualAdapterInactive,
    VirtualAdapterInstallError,
    WfpMethodException,
    BandwidthSendingFail,
    GlobalIPError,
    InvalidBridgedNetwork,
    IPAddressNotFound,
    MultipleIPsFor10NetworkNotSupported,
    VPNAdapterNotFound,
    VPNAdapterIsBusy,
    ERROR_USERMODE_HAPPENED,
    ERROR_CONNECTION_FAILED,
}
