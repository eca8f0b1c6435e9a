namespace Shell;

/// <summary>The account plan a notice is shown for.</summary>
internal enum PlanTier
{
    Pro20,
}
