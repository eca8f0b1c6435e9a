internal sealed partial class AlwaysOnlineStatus
{
    public AlwaysOnlineStatus(IAsyncSource connection) : base(connection)
    {
    }
}
