// Stand-in for the code's hidden strings. It decodes nothing: each key yields the opaque token
// "s" + the key.
using System.Globalization;

internal static class ResourceStrings
{
    internal static string GetString(int id) => "s" + id.ToString(CultureInfo.InvariantCulture);
}

// The same hidden strings under the name the App namespace uses.
internal static class StringTable
{
    internal static string px(int id) => ResourceStrings.GetString(id);
}
