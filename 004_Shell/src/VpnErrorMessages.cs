using LocalizationResources;

/// <summary>The text shown for a failed setup of the local VPN adapter.</summary>
internal static class VpnErrorMessages
{
    public static string GetVpnErrorMessage(AttachTarget target) => target switch
    {
        AttachTarget.SUCCESS => string.Empty,
        AttachTarget.VirtualAdapterNotInstalled => LocalizationResources_Global.VPNEthernetAdapterNotFound,
        AttachTarget.AddressConfigurationError or AttachTarget.SetVirtualAdapterIPError => LocalizationResources_Global.NoValidIPAddress,
        _ => LocalizationResources_DeviceConnection.GenericError,
    };
}
