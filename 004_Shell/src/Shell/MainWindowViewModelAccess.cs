namespace Shell
{
    /// <summary>
    /// The main window's view model (its DataContext) for the full-screen pop-out, until
    /// MainWindow2.Session.cs ([8 of 15]) brings the typed GetViewModel() into the build; that
    /// instance method then takes precedence over this one and this file can go.
    /// </summary>
    internal static class MainWindowViewModelAccess
    {
        public static dynamic GetViewModel(this MainWindow2 window) => window.DataContext;
    }
}
