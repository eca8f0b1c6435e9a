using Devices;

/// <summary>Which licence types a device may hold.</summary>
internal static class LicenseUtilities
{
    /// <summary>A licence the client knows and that is in force (not expired or of another OEM).</summary>
    public static bool IsSupportedLicense(LicenseType type) =>
        type is not (LicenseType.Undefined or LicenseType.Expired or LicenseType.WrongOEM);

    /// <summary>A runtime licence (paid or demo).</summary>
    public static bool IsRalberaLicense(LicenseType type) =>
        type is LicenseType.UniQloudRuntime or LicenseType.UniQloudRuntimeDemo;
}
