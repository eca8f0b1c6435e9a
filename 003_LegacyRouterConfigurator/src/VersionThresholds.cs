using ZENSATIA.Common;

/// <summary>HMI (router application) versions from which time features are shown.</summary>
internal static class VersionThresholds
{
    public static readonly ZENSATIAVersion MinimumHmiVersionToTimeNew = new ZENSATIAVersion(2, 0, 0, 0);
    public static readonly ZENSATIAVersion MinimumHmiVersionToLocalNTPServerInterfaces = new ZENSATIAVersion(2, 1, 0, 0);
}
