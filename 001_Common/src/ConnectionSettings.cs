/// <summary>
/// Immutable holder for four connection values fixed at construction; each getter returns one
/// constructor argument: name as host, output as user name, content as password, result as the
/// secure flag.
/// </summary>
public sealed class ConnectionSettings
{
    private readonly string _name;
    private readonly string _output;
    private readonly string _content;
    private readonly bool result;

    public ConnectionSettings(string name, string output, string content, bool result)
    {
        this._name = name;
        this._output = output;
        this._content = content;
        this.result = result;
    }

    public string GetHost()
    { return this._name; }

    public string GetUserName()
    { return this._output; }

    public string GetPassword()
    { return this._content; }

    public bool IsSecure()
    { return this.result; }
}
