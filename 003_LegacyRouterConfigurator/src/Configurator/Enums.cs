/*
 * Enumerations for proxy modes, grant kinds and log levels; LogLevel skips 1, 2 and 5, so casting
 * those integers gives unnamed values.
 */
namespace Configurator
{
    internal enum ProxyMode
    {
        Auto = 0,
        None = 1,
        SOCKS5 = 2,
        HTTP = 3,
        Undefined = 4,
    }
}

internal enum GrantType
{
    ByAuthorizationCode = 0,
    ByRefreshToken = 1,
}

internal enum LogLevel
{
    None = 0,
    Error = 3,
    Warning = 4,
    Info = 6,
    Debug = 7,
    Verbose = 8,
}
