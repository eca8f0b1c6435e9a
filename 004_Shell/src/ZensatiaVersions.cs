/// <summary>
/// Peer client versions the client checks (RemoteDeviceSession.ClientVersion), packed as
/// ZENSATIA.Common.ZENSATIAVersion.ToNumber packs them: four decimal digits per part.
/// </summary>
internal static class ZensatiaVersions
{
    public const long Version3_1_0_0 = 3_0001_0000_0000L;
    public const long Version4_0_0_14 = 4_0000_0000_0014L;
    public const long Version5_9_0_0 = 5_0009_0000_0000L;
    public const long Version6_9_0_0A = 6_0009_0000_0000L;
    public const long Version7_9_0_0A = 7_0009_0000_0000L;
    public const long Version9_0_0_19 = 9_0000_0000_0019L;
    public const long Version14_3_0_0B = 14_0003_0000_0000L;
}
