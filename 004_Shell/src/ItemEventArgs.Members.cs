/// <summary>A device channel could not open its data connection: a status and a message.</summary>
internal sealed partial class ItemEventArgs
{
    private readonly string status;
    private readonly string message;

    public ItemEventArgs(string status, string message)
    {
        this.status = status;
        this.message = message;
    }

    public string GetStatus() => status;

    public string GetMessage() => message;
}
