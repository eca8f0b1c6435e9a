internal sealed partial class UpdateChecker
{
    /// <summary>The outcomes Evaluate returns.</summary>
    public enum UpdateOutcome
    {
        Success,
        Failed,
        Cancelled,
        Postponed,
    }
}
