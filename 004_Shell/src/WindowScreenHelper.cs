using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using System.Windows.Interop;
using System.Windows.Media;
using Application = System.Windows.Application;
using Screen = System.Windows.Forms.Screen;

internal sealed class WindowScreenHelper
{
    /// <summary>
    /// Gets the <see cref="Screen"/> that displays the given window
    /// </summary>
    public static Screen GetScreenFromWindow(Window window)
    {
        if (window == null)
            throw new ArgumentNullException(nameof(window));

        // The handle is zero until the window has been shown, so call this after the window
        // exists.
        var interopHelper = new WindowInteropHelper(window);
        var windowHandle = interopHelper.Handle;

        return Screen.FromHandle(windowHandle);
    }

    /// <summary>
    /// The <see cref="Rect"/> expressed in device-independent units (1/96"), 
    /// rather than device-dependent pixels. 
    /// </summary>
    public static Rect GetWorkingArea(Screen screen, System.Windows.Media.Visual visual)
    {
        if (screen == null)
            throw new ArgumentNullException(nameof(screen));

        if (visual == null)
            throw new ArgumentNullException(nameof(visual));

        // Use a visual on the target monitor, since per-monitor DPI differs between screens.
        var dpiScaling = VisualTreeHelper.GetDpi(visual);

        // Screen doesn't know about WPF's per-monitor DPI, so its notion of 
        // "WorkingArea" is really just the device-dependent pixels. We have to 
        // transform those device-dependent values into WPF's per-monitor-
        // aware device-independent 1/96" units.
        return new Rect
        {
            X = screen.WorkingArea.X / dpiScaling.DpiScaleX,
            Y = screen.WorkingArea.Y / dpiScaling.DpiScaleY,
            Width = screen.WorkingArea.Width / dpiScaling.DpiScaleX,
            Height = screen.WorkingArea.Height / dpiScaling.DpiScaleY
        };
    }
}
