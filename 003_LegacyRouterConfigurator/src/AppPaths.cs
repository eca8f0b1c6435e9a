using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>Where the configurator keeps its files, and the one-way encoding of router secrets.</summary>
internal static class AppPaths
{
    /// <summary>The data folder; null means %AppData%\LegacyRouterConfigurator. Runs and tests may set it.</summary>
    public static string DataDirectory { get; set; }

    public static string GetAppDataDir() => DataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LegacyRouterConfigurator");

    public static int GetTickCount() => Environment.TickCount;

    /// <summary>SHA-256 of the UTF-8 text as lower-case hex (a null text counts as empty).</summary>
    public static string Encrypt(string text) => Convert.ToHexString(Encrypt(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();

    public static byte[] Encrypt(byte[] data) => SHA256.HashData(data);
}
