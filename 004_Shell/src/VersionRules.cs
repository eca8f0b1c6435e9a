internal static class VersionRules
{
    internal static ZENSATIA.Common.ZENSATIAVersion ReferenceVersion = new ZENSATIA.Common.ZENSATIAVersion(10, 7, 0, 0);

    internal static VersionOrder CompareVersions(
        ZENSATIA.Common.ZENSATIAVersion aaVersion
        ,
        ZENSATIA.Common.ZENSATIAVersion dcVersion)
    {
        // Equal versions, or an unset dc version of all zeros, mean there is nothing to compare.
        if (dcVersion.Equals(aaVersion) || dcVersion.Equals(new ZENSATIA.Common.ZENSATIAVersion(0, 0, 0, 0)))
        {
            return VersionOrder.NotApplicable;
        }

        if (dcVersion < aaVersion)
        {
            // Checked before the reference floor, so a newer dc always wins over a low installed
            // version.
            return VersionOrder.NewerASAvailable;
        }

        if (ReferenceVersion > aaVersion)
        {
            return VersionOrder.BelowReferenceVersion;
        }

        return VersionOrder.AlreadyInstalled;
    }
}
