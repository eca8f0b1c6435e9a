/// <summary>
/// Outcome of an operation: nothing to report, a restart status, or an error.
/// </summary>
public abstract record OperationResult
{
    /// <summary>The operation finished without anything to report.</summary>
    public sealed record EmptyResult : OperationResult;

    /// <summary>The operation finished with a restart status.</summary>
    public sealed record StatusResult(RestartState RestartStatus) : OperationResult;

    /// <summary>The operation failed.</summary>
    public sealed record ErrorResult : OperationResult;
}
