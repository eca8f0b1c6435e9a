/// <summary>A data connection to the peer (the VPN's packet link, a WebSocket …).</summary>
internal interface IConnection : System.IDisposable
{
    bool Send(byte[] buffer, int offset = 0, int? length = null);

    void AddDataHandler(DataHandler handler);

    void RemoveDataHandler(DataHandler handler);

    ConnectionOptions GetSession();

    void SetSession(ConnectionOptions options);

    bool TryFlush();
}
