/// <summary>
/// The proxy the settings applet saved (dec5.proxyType, proxyHost, proxyPort, proxyUserName,
/// proxyPassword), read from ConfigStore.
/// </summary>
internal sealed class DefaultConnectionSettings : ISessionFactory3
{
    public ConnectionSettings? CreateSession()
    {
        ConfigStore store = ConfigStore.GetInstance();
        var type = (ProxyType)store.GetInt("dec5.proxyType", (int)ProxyType.None);
        if (type == ProxyType.None)
            return null;

        return new ConnectionSettings(type, store.GetString("dec5.proxyHost", string.Empty), store.GetInt("dec5.proxyPort", 80),
            store.GetString("dec5.proxyUserName", string.Empty), store.GetString("dec5.proxyPassword", string.Empty));
    }
}
