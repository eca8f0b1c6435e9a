using System;
using System.Collections.Generic;

/// <summary>
/// A device's parameters as the management API describes them (RecordClient reads them as JSON,
/// DeviceInfoMapper puts them into the session's DeviceInfo), with its sub-devices.
/// </summary>
internal sealed class DeviceInfo2
{
    public string Name { get; set; }
    public string Notes { get; set; }
    public NetworkAddressInfo NetworkInformation { get; set; }
    public DeviceVersions VersionInfo { get; set; }
    public OsPlatformKind OSPlatformID { get; set; }
    public string OEM { get; set; }
    public DateTimeOffset? LastLoginTime { get; set; }
    public string UpdateStatus { get; set; }
    public bool RuntimeRequireUserAuthorization { get; set; }
    public int SystemFamilyId { get; set; }
    public IEnumerable<DeviceInfo3> Subdevices { get; set; } = Array.Empty<DeviceInfo3>();

    /// <summary>An unknown platform counts as Windows (DeviceInfoMapper).</summary>
    internal enum OsPlatformKind
    {
        Windows,
        Linux,
        MacOs,
        Android,
        Ios,
    }
}
