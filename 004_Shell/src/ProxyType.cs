/// <summary>The proxy kind as the settings applet stores it (dec5.proxyType).</summary>
internal enum ProxyType
{
    Auto = 0,
    None = 1,
    SOCKS5 = 2,
    HTTP = 3,
}
