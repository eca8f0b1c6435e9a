using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace App.Shell;

/// <summary>
/// The maximise box (WS_MAXIMIZEBOX) of a window's native style: taken off once the handle exists,
/// and asked by the title bar before it maximises on a double-click.
/// </summary>
internal static class WindowManager
{
    private const int GWL_STYLE = -16;
    private const int WS_MAXIMIZEBOX = 0x10000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int index, int newValue);

    public static void aua(Window window)
    {
        IntPtr handle = new WindowInteropHelper(window).Handle;
        SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_MAXIMIZEBOX);
    }

    public static bool aub(Window window)
    {
        return (GetWindowLong(new WindowInteropHelper(window).Handle, GWL_STYLE) & WS_MAXIMIZEBOX) != 0;
    }
}
