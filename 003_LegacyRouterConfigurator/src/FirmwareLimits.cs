/// <summary>
/// Router firmware versions (major.minor.build packed as major &lt;&lt; 24 | minor &lt;&lt; 16 | build)
/// from which optional features are offered.
/// </summary>
internal static class FirmwareLimits
{
    public const uint MinimumPasswordEncryption = (1u << 24) | (2u << 16);
    public const uint MaximumPasswordManagementModification = (1u << 24) | (3u << 16);
    public const uint InternetSharingMinVersion = (1u << 24) | (4u << 16);
    public const uint RoutingMinVersion = (1u << 24) | (5u << 16);
    public const uint MinimumDataRoaming = (1u << 24) | (5u << 16);
    public const uint MinimumTimeServerInLanDiscovery = (1u << 24) | (6u << 16);
    public const uint MinimumRoutingTable = (1u << 24) | (5u << 16);
    public const uint MinimumDnat = (1u << 24) | (6u << 16);

    public static string FormatVersion(uint version) => $"{version >> 24}.{(version >> 16) & 0xFF}.{version & 0xFFFF}";
}
