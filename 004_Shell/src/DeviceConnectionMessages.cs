using LocalizationResources;

/// <summary>The message the loading dialog shows for a device record the relay refused.</summary>
internal static class DeviceConnectionMessages
{
    public static string GetConnectionErrorMessage(DeviceRecord record)
    {
        switch (record.Result)
        {
        case ActivationResult.AlreadyControlled:
        case ActivationResult.GenericRefused:
            return LocalizationResources_DeviceConnection.ConnectionRejectedByRemoteUser;
        case ActivationResult.DeviceNotFound:
        case ActivationResult.AnonymousNotFound:
            return LocalizationResources_DeviceConnection.ConnectionFailedToHost;
        case ActivationResult.VersionMismatch:
            return LocalizationResources_DeviceConnection.LocalConnectionFailed_ProtocolVersionMismatch;
        default:
            return LocalizationResources_DeviceConnection.GenericError;
        }
    }
}
