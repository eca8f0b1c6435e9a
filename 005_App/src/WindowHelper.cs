/*
 * Reads and changes a WPF window's Win32 style through user32, using the native handle from
 * WindowInteropHelper, to test for or remove its maximize button.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

internal sealed class WindowHelper
{
	[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
	private static extern int GetWindowLong(IntPtr hWnd, [MarshalAs(UnmanagedType.I4)] int index);

	[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
	private static extern int SetWindowLong(IntPtr hWnd, [MarshalAs(UnmanagedType.I4)] int index, int newValue);

	public static void RemoveMaximizeBox(Window wnd)
	{
		IntPtr handle = new WindowInteropHelper(wnd).Handle;
		int windowLong = GetWindowLong(handle, -16);
		// -65537 is ~0x10000, so only the maximize-box bit is cleared in the style read from index
		// -16, and every other style bit is written back unchanged.
		SetWindowLong(handle, -16, windowLong & -65537);
	}

	public static bool HasMaximizeBox(Window wnd)
	{
		// Returns true while the 0x10000 bit is still set, so it reads false right after
		// RemoveMaximizeBox.
		return (GetWindowLong(new WindowInteropHelper(wnd).Handle, -16) & 0x10000) != 0;
	}
}
