using System.Windows;

namespace Shell
{
    internal static class WindowActivator
    {
        /// <summary>
        /// Shows and activates the window above the others; Topmost set and cleared again brings
        /// it forward without keeping it pinned on top.
        /// </summary>
        public static void BringToFront(Window window)
        {
            window.Show();
            window.Activate();
            window.Topmost = true;
            window.Topmost = false;
            window.Focus();
        }
    }
}
