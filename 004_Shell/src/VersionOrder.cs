/// <summary>How an installed version stands against an available one (VersionRules.CompareVersions).</summary>
internal enum VersionOrder
{
    NotApplicable,
    NewerASAvailable,
    BelowReferenceVersion,
    AlreadyInstalled,
}
