// Stand-in for the code's hidden strings. It decodes nothing: each key yields the opaque token
// "s" + the key.
using System.Globalization;

internal static class ResourceLookup
{
    internal static string ans(int id) => "s" + id.ToString(CultureInfo.InvariantCulture);
}

// The same hidden strings under the name App.Shell uses.
internal static class StringTable
{
    internal static string ans(int id) => ResourceLookup.ans(id);
}
