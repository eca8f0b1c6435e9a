namespace App.Shell;

/// <summary>
/// Proxy type as stored in dec5.proxyType.
/// </summary>
internal enum ProxyKind
{
    Auto = 0,
    None = 1,
    SOCKS5 = 2,
    HTTP = 3
}
