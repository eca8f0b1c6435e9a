public static partial class MessageBoxHelper
{
    internal enum UpdateChoice
    {
        Cancel,
        Update,
        Continue,
    }
}
