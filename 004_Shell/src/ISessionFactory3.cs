/// <summary>Hands out the proxy settings a connection (HTTP client, web view) uses; null means none are set.</summary>
internal interface ISessionFactory3
{
    ConnectionSettings? CreateSession();
}
