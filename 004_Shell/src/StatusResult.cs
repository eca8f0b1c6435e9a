internal struct StatusResult
{
    private bool _success;
    private string _message;

    /// <summary>
    /// Immutable from outside: both fields are set only through this constructor.
    /// </summary>
    public StatusResult(bool success, string message)
    {
        SetSuccess(success);
        SetMessage(message);
    }

    internal readonly bool GetSuccess()
    {
        return _success;
    }

    private void SetSuccess(bool success)
    {
        _success = success;
    }

    internal readonly string GetMessage()
    {
        return _message;
    }

    private void SetMessage(string message)
    {
        _message = message;
    }
}
