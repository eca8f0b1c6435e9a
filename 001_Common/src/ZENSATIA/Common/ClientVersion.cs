namespace ZENSATIA.Common;

/// <summary>
/// Major, minor and build of a peer's client, as read by the ZENSATIAVersion(ClientVersion)
/// constructor; it carries no revision.
/// </summary>
public sealed class ClientVersion
{
    private readonly int major;
    private readonly int minor;
    private readonly int build;

    public ClientVersion(int major, int minor, int build)
    {
        this.major = major;
        this.minor = minor;
        this.build = build;
    }

    public int GetMajor() => major;

    public int GetMinor() => minor;

    public int GetBuild() => build;
}
