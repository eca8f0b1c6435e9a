using System.Threading.Tasks;

/// <summary>Opens further links to the connected device (the local VPN's second link).</summary>
internal interface ClientInfo
{
    byte[] GetSessionKey();

    Task<ConnectOutcome> ConnectAsync(int port);
}
