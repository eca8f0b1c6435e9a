// Stand-in for the code's hidden strings (the obfuscator's StringDecoder, whose encrypted resource
// is not in the repo). It decodes nothing: each key yields the opaque token "s" + the key.
using System.Globalization;

internal static class StringDecoder
{
    internal static string GetString(int id) => "s" + id.ToString(CultureInfo.InvariantCulture);
}

// The same hidden strings under the name App/AudioDevices uses.
internal static class StringLookup
{
    internal static string Get(int id) => StringDecoder.GetString(id);

    internal static string GetString(int id) => StringDecoder.GetString(id);
}
