using System;

/// <summary>
/// Holds a component update together with the version reported as running on the remote side.
/// </summary>
internal sealed partial class ComponentUpdateInfo
{
    private readonly Tools.ProductUpdate.ComponentUpdate component;

    private readonly ZENSATIA.Common.ZENSATIAVersion version;

    /// <summary>
    /// Initializes an instance of <see cref="ComponentUpdateInfo"/>.
    /// </summary>
    /// <param name="update">Component being notified.</param>
    /// <param name="remoteRunningAppVersion">Version running on the remote side.</param>
    public ComponentUpdateInfo(Tools.ProductUpdate.ComponentUpdate update, ZENSATIA.Common.ZENSATIAVersion remoteRunningAppVersion)
    {
        // Both arguments are required; the instance is never built with a null part.
        if (update == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(1375964087));
        }
        this.component = update;
        if ((object)remoteRunningAppVersion == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(1375964090));
        }
        this.version = remoteRunningAppVersion;
    }

    /// <summary>
    /// Built by a parameterless constructor not shown in this file, so the null checks above do not
    /// cover it.
    /// </summary>
    private static readonly ComponentUpdateInfo defaultInstance = new ComponentUpdateInfo();

    /// <summary>
    /// Returns the same shared instance on every call.
    /// </summary>
    public static ComponentUpdateInfo GetDefault() => defaultInstance;

    /// <summary>
    /// Gets the component update being notified.
    /// </summary>
    public Tools.ProductUpdate.ComponentUpdate GetComponent()
    {
        return this.component;
    }

    /// <summary>
    /// Gets the remote running version paired with <see cref="GetComponent"/>.
    /// </summary>
    public ZENSATIA.Common.ZENSATIAVersion GetVersion()
    {
        return this.version;
    }
}
