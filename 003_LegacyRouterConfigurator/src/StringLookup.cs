// Stand-in for the code's hidden strings. It decodes nothing: each key yields the opaque token
// "s" + the key.
using System.Globalization;

internal static class StringLookup
{
    internal static string Get(int id) => "s" + id.ToString(CultureInfo.InvariantCulture);

    internal static string GetString(int id) => Get(id);
}
