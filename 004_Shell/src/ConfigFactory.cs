/// <summary>Creates the cloud connection of a window.</summary>
internal static class ConfigFactory
{
    /// <summary>
    /// configName is the relay the start was given ("host:port"); the window's callbacks get the
    /// certificate prompt, the login request and its answers.
    /// </summary>
    public static ConnectionManager CreateConfig(IFileTransferService callbacks, string configName, ISessionFactory3 sessionFactory, bool isService, ClientOptions2 options)
    {
        var manager = new ConnectionManager();
        manager.Configure(callbacks, configName);
        return manager;
    }
}
