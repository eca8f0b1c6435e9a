/*
 * Static helpers for platform and Windows version checks, assembly version lookup, byte array
 * comparison and hex conversion, byte size formatting, socket teardown and small string checks.
 * The members hold no shared state; the Windows-only ones reach native functions through
 * IpHelperApi.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;

using ZENSATIA.Common;

public static class PlatformHelper
{
    public static bool IsSupportedPlatform()
    {
        // On Linux the answer is just whether the operating system is 64-bit; any platform other
        // than Linux or Windows throws below.
        if (OperatingSystem.IsLinux()) return Environment.Is64BitOperatingSystem;
        else if (OperatingSystem.IsWindows())
        {
            bool isWow64 = false;
            // The export is looked up first so IsWow64Process is only called when kernel32
            // provides it; if it is missing, isWow64 stays false.
            bool isWow64Process = ModuleExportExists("kernel32.dll", "IsWow64Process") && IpHelperApi.IsWow64Process(IpHelperApi.GetCurrentProcess(), out isWow64);
            // True only when the call succeeded and reported the current process as running under
            // WOW64, that is a 32-bit process on 64-bit Windows.
            return isWow64Process & isWow64;
        }
        throw new PlatformNotSupportedException();
    }

    public static bool IsWindows8OrNewer()
    {
        // The version 6.2 build 9200 is compared whole, so for example 6.2.9200.0 and 10.0 pass
        // while 6.1 fails.
        Version vista = new(6, 2, 9200, 0);
        return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= vista;
    }

    public static bool IsWindowsVistaOrNewer() => Environment.OSVersion.Platform == PlatformID.Win32NT && (Environment.OSVersion.Version.Major >= 6);
    public static bool IsLegacyPlatform()
    {
        return false;
    }

    [SupportedOSPlatform("windows")]
    public static bool ModuleExportExists(string moduleName, string procName)
    {
        // GetModuleHandle finds only modules already loaded into this process and does not load
        // one, so a zero handle means the export is reported missing.
        IntPtr szLocalWow64ChkP = IpHelperApi.GetModuleHandle(moduleName);
        if (szLocalWow64ChkP != IntPtr.Zero)
        {
            var procAddress = IpHelperApi.GetProcAddress(szLocalWow64ChkP, procName);
            if (procAddress != IntPtr.Zero) { return true; }
        }
        return false;
    }

    #region Version Checker
    public static string GetBaseDirectory()
    {
        return Path.GetDirectoryName(AppContext.BaseDirectory);
    }
    public static Version GetAssemblyVersion()
    {
        return Assembly.GetExecutingAssembly().GetName().Version;
    }
    public static ZENSATIAVersion GetAppVersion()
    {
        var v = GetAssemblyVersion();
        return new ZENSATIAVersion(v.Major, v.Minor, v.Build, v.Revision);
    }
    public static long GetAppVersionNumber()
    {
        var v = GetAssemblyVersion();
        var version = new ZENSATIAVersion(v.Major, v.Minor, v.Build, v.Revision);
        return version.ToNumber();
    }
    #endregion
    #region string - xml - C++ sharp
    public static bool HasNoUnsafeChars(string text)
    {
        // Returns false as soon as any of the six characters < > " ' [ ] appears.
        return !(text.Contains('<') ||
               text.Contains('>') ||
               text.Contains('"') ||
               text.Contains('\'') ||
               text.Contains('[') ||
               text.Contains(']'));
    }
    #endregion

    #region Time Const

    public static int GetTickCount() => Environment.TickCount;

    /// <summary>
    /// 86,400,000 ms is one day; TickCount wraps, and the int subtraction wraps too rather than
    /// throwing in the default unchecked context.
    /// </summary>
    public static int GetTickCountMinusDay() => Environment.TickCount - 86400000;

    #endregion

    #region Encoding

    public static string GetUtf8PreambleString() => Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

    public static bool BytesEqual(byte[] source, byte[] target)
    {
        // Two null arrays count as equal and exactly one null as unequal; otherwise lengths must
        // match before the byte loop.
        if (source == null && target == null)
            return true;

        if ((source != null && target == null) || (source == null && target != null))
            return false;

        if (source.Length != target.Length)
            return false;

        for (var i = 0; i < source.Length; i++)
        {
            if (source[i] != target[i])
                return false;
        }

        return true;
    }

    public static bool BytesEqual(byte[] source, byte[] target, int length)
    {
        // Compares only the first length bytes; if either array is shorter than that, the result
        // is false rather than an exception.
        if (source.Length < length || target.Length < length)
            return false;

        for (var i = 0; i < length; i++)
        {
            if (source[i] != target[i])
                return false;
        }

        return true;
    }

    public static bool BytesEqual(byte[] source, byte[] target, int soffset, int toffset, int length)
    {
        if (source.Length < soffset + length || target.Length < toffset + length)
            return false;

        for (var i = 0; i < length; i++)
        {
            if (source[i + soffset] != target[i + toffset])
                return false;
        }

        return true;
    }

    public static bool IsAllZero(byte[] _buffer)
    {
        for (int i = 0; i < _buffer.Length; i++)
            if (_buffer[i] != 0x00)
                return false;

        return true;
    }

    public static string GuidToString(byte[] data)
    {
        if (data == null)
        {
            return "00000000-0000-0000-0000-000000000000";
        }
        try
        {
            // The Guid constructor needs exactly 16 bytes; any other length throws and falls back
            // to the same text returned for null.
            Guid guidID = new Guid(data);
            return $"{guidID}";
        }
        catch
        {
            return "00000000-0000-0000-0000-000000000000";
        }
    }

    /// <summary>
    /// bytes size String
    /// </summary>
    public static string FormatByteSize(long fileSize)
    {
        if (fileSize < 1024 * 1024)
        {
            // Below 1 MiB the size is rounded up to whole KiB, e.g. 1536 bytes gives
            // Math.Ceiling(1.5) = 2, shown as "2Kb".
            double kilobytes = Math.Ceiling((double)fileSize / 1024);
            return kilobytes.ToString("N0") + "Kb";
        }
        else
        {
            // From 1 MiB up the value is shown with two decimals, e.g. 3,145,728 bytes gives 3.00
            // followed by the suffix written below.
            double megabytes = (double)fileSize / 1024 / 1024;
            return megabytes.ToString("N2") + "<m";
        }
    }

    public static void CloseSocket(ref Socket socket)
    {
        try
        {
            if (socket != null)
            {
                try
                {
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch
                {
                }
                socket.Close();
            }
        }
        catch
        {
        }

        // The caller's reference is cleared in every case, even if closing failed.
        socket = null;
    }

    #endregion

    #region Bytes Convert

    public static string ToHexString(byte[] b)
    {
        return ToHexString(b, b.Length);
    }

    public static string ToHexString(byte[] b, int count)
    {
        char[] operateChar = new char[count * 2];
        byte uChar;

        for (int i = 0, j = 0; i < count; ++i, ++j)
        {
            uChar = (byte)(b[i] >> 4);
            // Nibbles 0-9 map to '0'-'9' by adding 0x30 and 10-15 add 0x57, giving lower-case
            // 'a'-'f', so 0xAB becomes "ab".
            operateChar[j] = (char)(uChar > 0x9 ? uChar + 0x37 + 0x20 : uChar + 0x30);

            uChar = (byte)(b[i] & 0xf);
            operateChar[++j] = (char)(uChar > 0x9 ? uChar + 0x37 + 0x20 : uChar + 0x30);
        }

        return new string(operateChar);
    }

    public static byte[] FromHexString(string s)
    {
        // Empty or odd-length input yields an empty array; other characters are not checked, and
        // each digit is decoded by range: above 'Z' as lower-case, above '9' as upper-case, else
        // as a decimal digit.
        if (s.Length == 0 || s.Length % 2 != 0)
            return new byte[0];

        byte[] b = new byte[s.Length / 2];
        char c;

        for (int i = 0, j = 0; i < b.Length; ++i, ++j)
        {
            c = s[j];
            b[i] = (byte)((c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0')) << 4);
            c = s[++j];
            b[i] |= (byte)(c > '9' ? (c > 'Z' ? (c - 'a' + 10) : (c - 'A' + 10)) : (c - '0'));
        }
        return b;
    }

    #endregion

    public static void Swap<T>(ref T obj1, ref T obj2)
    {
        T temp = obj1;
        obj1 = obj2;
        obj2 = temp;
    }

    [SupportedOSPlatform("windows")]
    public static bool IsAdministrator()
    {
        using (var identify = WindowsIdentity.GetCurrent())
        {
            var principal = new WindowsPrincipal(identify);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

    public static string NormalizePath(string appMDrivePath)
    {
        return appMDrivePath.Replace('/', Path.DirectorySeparatorChar);
    }
}
