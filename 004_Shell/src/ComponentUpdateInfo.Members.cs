internal sealed partial class ComponentUpdateInfo
{
    /// <summary>The default instance: an empty component update at version 0.0.0.0.</summary>
    private ComponentUpdateInfo()
        : this(new Tools.ProductUpdate.ComponentUpdate(), new ZENSATIA.Common.ZENSATIAVersion(0, 0, 0, 0))
    {
    }
}
