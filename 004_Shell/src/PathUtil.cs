/*
 * Splits, joins and converts backslash-separated paths with plain string operations rather than
 * the platform path API.
 */
using System.IO;
using System.Linq;

internal static class PathUtil
{
    public static string GetDirectoryName(string path)
    {
        // With no backslash the directory is an empty string, not null; "a\b\c" gives "a\b".
        int index = path.LastIndexOf('\\');
        if (index != -1)
        {
            return path.Substring(0, index);
        }

        return string.Empty;
    }

    public static string GetFileName(string path)
    {
        // "a\b\c" gives "c"; a path ending in a backslash gives an empty name.
        int index = path.LastIndexOf('\\');
        if (index != -1)
        {
            string value = path;
            int start = index + 1;
            return value.Substring(start, value.Length - start);
        }
        return path;
    }

    public static string JoinPath(string[] parts)
    {
        string separator = StringDecoder.GetString(1375941733);
        // Trimming strips backslashes at both ends of every part, including any leading one on the
        // first part.
        string result = string.Join(separator, parts.Select(part => part.Trim('\\')));
        string last = parts.LastOrDefault();
        // An empty array yields null here, so nothing is appended.
        bool endsWithSeparator = last != null && last.EndsWith('\\');
        if (endsWithSeparator)
        {
            result += StringDecoder.GetString(1375941733);
        }
        return result;
    }

    public static string ToBackslashes(string path)
    {
        return path.Replace('/', '\\');
    }

    public static string ToPlatformSeparators(string path)
    {
        return path.Replace('\\', Path.DirectorySeparatorChar);
    }
}
