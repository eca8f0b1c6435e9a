using System;

/// <summary>The running Windows version.</summary>
internal static class NativeOsInfo
{
    public static int GetMajorVersion() => Environment.OSVersion.Version.Major;
}
