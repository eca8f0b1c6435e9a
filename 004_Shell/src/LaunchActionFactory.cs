using Tools.APIClient.Models;

/// <summary>
/// Makes the launch action for a sub-device's service by its type; null for a type that has none
/// (the caller reports it as not recognised).
/// </summary>
internal static class LaunchActionFactory
{
    public static ItemDescriptorBase CreateAction(IDeviceRecord service, IServiceNode subdevice)
    {
        return (ServiceType)service.Type switch
        {
            ServiceType.VNC => new VncLaunchAction(service, subdevice),
            _ => null,
        };
    }
}
