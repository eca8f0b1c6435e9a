using System;
using System.IO;
using System.Reflection;

/// <summary>
/// The applet's version, as logged at start.
/// </summary>
internal static class VersionInfo
{
    public static Version eil() => Assembly.GetExecutingAssembly().GetName().Version;
}

/// <summary>
/// The folder the applet is installed in.
/// </summary>
internal static class zw
{
    public static string eik() => Path.GetDirectoryName(AppContext.BaseDirectory);
}
