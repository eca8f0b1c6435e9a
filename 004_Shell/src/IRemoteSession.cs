/// <summary>A session with a device.</summary>
internal interface IRemoteSession
{
    bool IsConnected();
}
