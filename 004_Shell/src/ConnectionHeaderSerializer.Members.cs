internal static partial class ConnectionHeaderSerializer
{
    internal sealed partial class SessionHeader
    {
        // Parse fills a new header through an object initializer.
        internal SessionHeader()
        {
        }
    }
}
