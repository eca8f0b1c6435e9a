using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Shell;

/// <summary>
/// The remote desktop feature of a session: the screen views showing it (docked in the main window,
/// or in the full-screen pop-out) on the thread that created it.
/// </summary>
internal sealed class FeatureWindow : DispatcherObject
{
    private readonly List<RemoteScreenControl> views = new();

    public void Attach(RemoteScreenControl view)
    {
        if (!views.Contains(view))
        {
            views.Add(view);
        }
    }

    /// <summary>The docked screen view (the first one not in a pop-out).</summary>
    public RemoteScreenControl GetDesktopView() => views.FirstOrDefault(v => Window.GetWindow(v) is not SplashWindow) ?? views.FirstOrDefault()!;

    /// <summary>The open full-screen pop-out, if any.</summary>
    public SplashWindow? GetSplashWindow() => views.Select(Window.GetWindow).OfType<SplashWindow>().FirstOrDefault(w => w.IsVisible);

    public Window? GetWindow() => GetSplashWindow();

    public void CloseWindow() => GetSplashWindow()?.Close();
}
