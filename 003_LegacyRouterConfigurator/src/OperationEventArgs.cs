/*
 * Event data reporting how an operation ended: a job value, an Outcome, a message and an optional
 * detail, source and correlation id are fixed by the constructor and read back through getter
 * methods.
 */
using System;

internal sealed class OperationEventArgs : EventArgs
{
    /// <summary>
    /// Values are implicit: Succeeded 0, Failed 1, Cancelled 2, so inserting a member shifts the
    /// numbers of the later ones.
    /// </summary>
    public enum Outcome
    {
        /// <summary>
        /// Command succeeded
        /// </summary>
        Succeeded = 0,
        /// <summary>
        /// Authentication failed
        /// </summary>
        Failed,
        /// <summary>
        /// Command was cancelled
        /// </summary>
        Cancelled
    }

    private readonly GrantType job;

    private readonly OperationEventArgs.Outcome outcome;

    private readonly string message;

    private readonly string detail;

    private readonly string source;

    private readonly Nullable<Guid> correlationId;


    /// <summary>
    /// Only job, outcome and message are required; omitted optional arguments leave detail, source
    /// and correlation id null.
    /// </summary>
    public OperationEventArgs(GrantType _job, OperationEventArgs.Outcome _outcome, string _message, string _detail = null, string _source = null, Nullable<Guid> _correlationId = null)
    {
        job = _job;
        outcome = _outcome;
        message = _message;
        detail = _detail;
        source = _source;
        correlationId = _correlationId;
    }

    public GrantType GetJob()
    {
        return job;
    }
    public OperationEventArgs.Outcome GetOutcome()
    {
        return outcome;
    }
    public string GetMessage()
    {
        return message;
    }
    public string GetDetail()
    {
        return detail;
    }
    public string GetSource()
    {
        return source;
    }
    public Nullable<Guid> GetCorrelationId()
    {
        return correlationId;
    }

    /// <summary>
    /// Concatenates the pieces as built, e.g. job J, outcome Failed and message "m" give
    /// {LanSettings=J{GetOutcome=Failed, {0}="{1}"m.
    /// </summary>
    public override string ToString()
    {
        var str01 = "{{{0}={1}";
        var str02 = "LanSettings";
        var str03 = string.Format(str01, str02, GetJob());

        var str11 = "{{{0}={1}";
        var str12 = nameof(GetOutcome);
        var str13 = string.Format(str11, str12, GetOutcome());

        var str21 = ", {0}=\"{1}\"";
        var str23 = GetMessage();
        return str03 + str13 + str21 + str23;
    }
}
