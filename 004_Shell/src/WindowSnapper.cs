/*
 * Switches a WPF window between a docked state that fills a screen's working area and an undocked
 * state at remembered bounds. Docking saves the current position and size into restoreBounds
 * before resizing, and undocking reapplies them, so the saved bounds come from the last dock.
 * DockAtPoint undocks to the saved size while placing the window around a screen point.
 */
using System;
using System.Windows;
using System.Windows.Media;

internal sealed class WindowSnapper
{
    private readonly Window window;

    private DockState dockState;

    private Rect restoreBounds;

    public WindowSnapper(Window window)
    {
        this.window = window ?? throw new ArgumentNullException("window");
        // A window that is maximized at construction is treated as already docked.
        dockState = ((window.WindowState != WindowState.Maximized) ? DockState.Undocked : DockState.Docked);
    }

    public DockState GetDockState()
    {
        return dockState;
    }

    public bool IsDocked()
    {
        return dockState == DockState.Docked;
    }

    public void ToggleDock()
    {
        if (IsDocked())
        {
            Undock();
        }
        else
        {
            DockToCurrentScreen();
        }
    }

    public void Maximize()
    {
        window.WindowState = WindowState.Maximized;
    }

    public void DockToCurrentScreen()
    {
        System.Windows.Forms.Screen screen = WindowScreenHelper.GetScreenFromWindow(window);
        DockToScreen(screen);
    }

    public void DockToScreen(System.Windows.Forms.Screen screen)
    {
        // Leaves the maximized state first, because the working-area rectangle is applied as a
        // normal-state position and size.
        if (window.WindowState == WindowState.Maximized)
        {
            window.WindowState = WindowState.Normal;
        }
        // Blocks user resizing while docked; Undock and DockAtPoint restore CanResize.
        window.ResizeMode = ResizeMode.CanMinimize;
        // Must come before ApplyBounds, otherwise restoreBounds would hold the docked geometry
        // instead of the pre-dock one.
        SaveBounds();
        Rect rect = WindowScreenHelper.GetWorkingArea(screen, window);
        ApplyBounds(rect);
        dockState = DockState.Docked;
        window.Show();
    }

    public void Undock()
    {
        window.ResizeMode = ResizeMode.CanResize;
        ApplyBounds(restoreBounds);
        dockState = DockState.Undocked;
        window.WindowState = WindowState.Normal;
        window.Show();
    }

    public void DockAtPoint(System.Drawing.Point point)
    {
        // Does nothing when the window is already undocked.
        if (IsDocked())
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(window);
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(point);
            // Shrinks the window about the point so it keeps the same relative spot: with restored
            // width 800 and docked width 1600, the ratio is 0.5; a point at x 1000 on a screen
            // whose left is 0 gives offsetX 500, and left is 500, so the point stays 62.5% across
            // in both widths. Dividing by the DPI scale turns device pixels into WPF units.
            double widthRatio = restoreBounds.Width / window.Width;
            double heightRatio = restoreBounds.Height / window.Height;
            double offsetX = point.X * (1.0 - widthRatio);
            System.Drawing.Rectangle bounds = screen.Bounds;
            double left = (offsetX + bounds.Left * widthRatio) / dpi.DpiScaleX;
            double offsetY = point.Y * (1.0 - heightRatio);
            bounds = screen.Bounds;
            double top = (offsetY + bounds.Top * heightRatio) / dpi.DpiScaleY;
            window.ResizeMode = ResizeMode.CanResize;
            window.Left = left;
            window.Top = top;
            window.Width = restoreBounds.Width;
            window.Height = restoreBounds.Height;
            window.WindowState = WindowState.Normal;
            dockState = DockState.Undocked;
            window.Show();
        }
    }

    private void SaveBounds()
    {
        restoreBounds = new Rect(window.Left, window.Top, window.Width, window.Height);
    }

    private void ApplyBounds(Rect bounds)
    {
        window.Left = bounds.X;
        window.Top = bounds.Y;
        window.Width = bounds.Width;
        window.Height = bounds.Height;
    }
}
