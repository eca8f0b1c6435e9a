using System;

/// <summary>
/// Turns a Version into display text; parts that are undefined (-1) are left out, and so is a zero
/// revision.
/// </summary>
internal sealed class VersionFormatter
{
    private readonly IRequestClient requestClient;

    public VersionFormatter(IRequestClient requestClient)
    {
        this.requestClient = requestClient;
    }

    internal static string FormatVersion(Version version)
    {
        string minor;
        string build;
        string revision;
        // The prefix text comes from StringDecoder; an undefined part gives an empty string, so
        // the pieces simply join in order.
        string major = version.Major == -1 ? string.Empty : $"{StringDecoder.GetString(1375963785)}{version.Major}";
        
        if (version.Minor == -1)
        {
            minor = string.Empty;
        }
        else
        {
            minor = $"{StringDecoder.GetString(1375963801)}{version.Minor}";
        }
        
        if (version.Build == -1)
        {
            build = string.Empty;
        }
        else
        {
            build = $"{StringDecoder.GetString(1375963817)}{version.Build}";
        }

        if (version.Revision == -1 || version.Revision == 0)
        {
            revision = string.Empty;
        }
        else
        {
            revision = $"{StringDecoder.GetString(1375963833)}{version.Revision}";
        }

        return major + minor + build + revision;
    }
}
