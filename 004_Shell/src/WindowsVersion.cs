/*
 * Turns stored platform, version, service pack and suite-mask values into a display name for the
 * operating system. ToString picks a branch by platform, and each branch tests the major and minor
 * numbers in a fixed order and returns a string from StringDecoder. Two mask helpers refine the
 * choice inside those branches. Any combination without a matching case yields an empty string.
 */
using System;
using System.Diagnostics.CodeAnalysis;

/// <summary>
///     Information about Windows' version in current operating system.
/// </summary>
internal sealed class WindowsVersion
{
    #region Fields

    /// <summary>
    /// These fields are set only by the constructors and read only by the ToString branches; in the
    /// major 10 branch the service pack major is compared against fixed thresholds such as 17677.
    /// </summary>
    private PlatformID windowsItemPlatform;
    private int windowsItemVersionMajor;
    private int windowsItemVersionMinor;
    private int windowsItemServicePackMajor;
    private int windowsItemServicePackMinor;
    private int windowsItemSuiteMask;

    #endregion

    #region CTOR

    /// <summary>
    /// This overload leaves windowsItemServicePackMinor at 0, so IsSuiteWinftIsWorkstation always
    /// tests the suite mask for objects built here.
    /// </summary>
    public WindowsVersion(PlatformID windowsItemPlatformArgument, int windowsItemVersionMajorArgument, int windowsItemVersionMinorArgument, int windowsItemServicePackMajorArgument,
        int windowsItemSuiteMaskArgument)
    {
        windowsItemPlatform = windowsItemPlatformArgument;
        windowsItemVersionMajor = windowsItemVersionMajorArgument;
        windowsItemVersionMinor = windowsItemVersionMinorArgument;
        windowsItemServicePackMajor = windowsItemServicePackMajorArgument;
        windowsItemSuiteMask = windowsItemSuiteMaskArgument;
    }

    /// <summary>
    /// The service pack minor is the last parameter, after the suite mask, unlike the field order.
    /// </summary>
    public WindowsVersion(PlatformID windowsItemPlatformArgument, int windowsItemVersionMajorArgument, int windowsItemVersionMinorArgument, int windowsItemServicePackMajorArgument,
        int windowsItemSuiteMaskArgument, int windowsItemServicePackMinorArgument)
    {
        windowsItemPlatform = windowsItemPlatformArgument;
        windowsItemVersionMajor = windowsItemVersionMajorArgument;
        windowsItemVersionMinor = windowsItemVersionMinorArgument;
        windowsItemServicePackMajor = windowsItemServicePackMajorArgument;
        windowsItemServicePackMinor = windowsItemServicePackMinorArgument;
        windowsItemSuiteMask = windowsItemSuiteMaskArgument;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Platforms other than Win32NT and WinCE produce an empty string.
    /// </summary>
    public override string ToString()
    {
        switch (windowsItemPlatform)
        {
            case PlatformID.Win32NT:
                return GetStringFromPlatformIdWin32NT();
            case PlatformID.WinCE:
                return GetStringFromPlatformIdWinCe();
        }

        return string.Empty;
    }

    private string GetStringFromPlatformIdWinCe()
    {
        // Example: major 7, minor 3 returns the decoded prefix followed by "3"; major 8, minor 1
        // falls to the last line and returns prefix, "8", separator, "1".
        if (windowsItemVersionMajor == 6 && windowsItemVersionMinor == 0)
        {
            return StringDecoder.GetString(1375934619);
        }

        if (windowsItemVersionMajor == 7)
        {
            return StringDecoder.GetString(1375934653) + windowsItemVersionMinor.ToString();
        }

        return StringDecoder.GetString(1375930203) + windowsItemVersionMajor.ToString() + StringDecoder.GetString(1375934274) + windowsItemVersionMinor.ToString();
    }

    private string GetStringFromPlatformIdWin32NT()
    {
        // Within major 5, the 0x40 mask bit is checked first, so it takes precedence over every
        // minor number; any other minor with that bit clear falls through the later branches and
        // returns an empty string.
        if (windowsItemVersionMajor == 5)
        {
            if (IsWorkstationNameTagOrNameTablet())
            {
                return StringDecoder.GetString(1375930217);
            }

            if (IsSuiteWinftIsWorkstation() && windowsItemVersionMinor == 2)
            {
                return StringDecoder.GetString(1375930121);
            }

            if (windowsItemVersionMinor == 0)
            {
                return StringDecoder.GetString(1375930159);
            }

            if (windowsItemVersionMinor == 1)
            {
                return StringDecoder.GetString(1375930170);
            }

            if (windowsItemVersionMinor == 2)
            {
                return StringDecoder.GetString(1375930315);
            }
        }

        // Minors 0 through 3 each split on IsSuiteWinftIsWorkstation, and minor 1 tests the 0x40
        // bit before that; other minors fall through to an empty string.
        if (windowsItemVersionMajor == 6)
        {
            if (windowsItemVersionMinor == 0)
            {
                if (IsSuiteWinftIsWorkstation())
                {
                    return StringDecoder.GetString(1375930347);
                }

                return StringDecoder.GetString(1375930241);
            }

            if (windowsItemVersionMinor == 1)
            {
                if (IsWorkstationNameTagOrNameTablet())
                {
                    return StringDecoder.GetString(1375930269);
                }

                if (IsSuiteWinftIsWorkstation())
                {
                    return StringDecoder.GetString(1375930299);
                }

                return StringDecoder.GetString(1375929948);
            }

            if (windowsItemVersionMinor == 2)
            {
                if (IsSuiteWinftIsWorkstation())
                {
                    return StringDecoder.GetString(1375929964);
                }

                return StringDecoder.GetString(1375929858);
            }

            if (windowsItemVersionMinor == 3)
            {
                if (IsSuiteWinftIsWorkstation())
                {
                    return StringDecoder.GetString(1375929874);
                }

                return StringDecoder.GetString(1375929911);
            }
        }

        // With IsSuiteWinftIsWorkstation true, the service pack major is banded as below 17677,
        // 17677 to 20347, or 20348 and up; otherwise 22000 and up gets one string and anything
        // lower another. Example: value 19000 with the test true returns the second string.
        if (windowsItemVersionMajor == 10 && windowsItemVersionMinor == 0)
        {
            if (IsSuiteWinftIsWorkstation())
            {
                if (windowsItemServicePackMajor < 17677)
                {
                    return StringDecoder.GetString(1375930053);
                }

                if (windowsItemServicePackMajor < 20348)
                {
                    return StringDecoder.GetString(1375930075);
                }

                return StringDecoder.GetString(1375930097);
            }

            if (windowsItemServicePackMajor >= 22000)
            {
                return StringDecoder.GetString(1375930007);
            }

            return StringDecoder.GetString(1375930020);
        }

        return string.Empty;
    }

    [SuppressMessage("ReSharper", "BitwiseOperatorOnEnumWithoutFlags")]
    private bool IsSuiteWinftIsWorkstation()
    {
        // Only service pack minor 0 or 1 consults bit 0x80000000 of the mask, and any other value
        // counts as true. The int mask and the uint literal combine as long, so a negative mask
        // with the high bit set still gives a nonzero result; e.g. mask 0x80000010 tests true and
        // mask 0x10 false.
        if (windowsItemServicePackMinor is 0 or 1)
        {
            return (windowsItemSuiteMask & 0x80000000) is not 0;
        }

        return true;
    }

    /// <summary>
    /// Tests bit 0x40 of the suite mask, regardless of the service pack minor; e.g. mask 0x50 gives
    /// true and 0x10 false.
    /// </summary>
    private bool IsWorkstationNameTagOrNameTablet() => (windowsItemSuiteMask & 0x00000040) is not 0;

    #endregion
}
