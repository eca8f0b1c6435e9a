public abstract partial class AddressMaskBase
{
    /// <summary>
    /// The IP dialog was closed without applying.
    /// </summary>
    public sealed class CancelledResult : AddressMaskBase
    {
    }
}
