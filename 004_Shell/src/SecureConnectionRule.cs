/// <summary>
/// Validate returns false and reports a message through the optional callback for a null
/// connection. It does the same, appending the deadline, when errors are not ignored and an SSL
/// connection has a non-zero deadline. Otherwise it returns true.
/// </summary>
internal sealed class SecureConnectionRule : ResultBase {
    private readonly bool ignoreErrors;


    public SecureConnectionRule(bool ignoreErrors)
    {
        this.ignoreErrors = ignoreErrors;
    }

    public bool Validate(IConnection connection, System.Action<string> report)
    {
        if(connection is null)
        {
            report?.Invoke(StringDecoder.GetString(1375941371));
            return false;
        }

        if(!ignoreErrors && connection.CreateProtocol() == TransportKind.SSL && connection.GetDeadline() != 0)
        {
            report?.Invoke(StringDecoder.GetString(1375940929) + connection.GetDeadline());
            return false;
        }

        return true;
    }
}
