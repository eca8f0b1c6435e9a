using System;
using System.Windows.Input;

namespace Configurator
{
    /// <summary>Shows a message named by its resource key.</summary>
    internal interface IMessageHost
    {
        void ShowMessage(string key);
    }

    /// <summary>
    /// What the configurator's view models share: the signed-in session (server settings), the
    /// main window, message boxes, and the sign-in that may run an action once done.
    /// </summary>
    internal static class AppContext
    {
        /// <summary>File name of the imported CA certificate in the session's certificate folder.</summary>
        public static readonly string CaBundleFilename = StringLookup.Get(452214183);

        public static SettingsViewModel Session { get; set; }

        /// <summary>The appearance (theme, font size, accent colour), made at the start.</summary>
        public static ThemeSettings Theme { get; set; }

        public static MainWindow MainWindow { get; set; }

        public static MainWindow MainHost => MainWindow;

        public static IMessageHost Instance { get; set; }

        public static DialogService Dialogs { get; } = new DialogService();

        public static DeferredAction DeferredAction { get; } = new DeferredAction();

        public static Account Account { get; } = new Account();

        public static ICommand SignInCommand { get; } = new RelayCommand(_ => Account.SignIn(null));
    }

    /// <summary>An action kept until the user has signed in.</summary>
    internal sealed class DeferredAction
    {
        private Action pending;

        public void Set(Action action) => pending = action;

        public bool IsPending() => pending != null;

        public void Run()
        {
            Action action = pending;
            pending = null;
            action?.Invoke();
        }
    }
}

/// <summary>The user's account on the management server.</summary>
internal sealed class Account
{
    /// <summary>Opens the sign-in page; <paramref name="then"/> runs once signed in.</summary>
    public void SignIn(Action then)
    {
        Configurator.AppContext.DeferredAction.Set(then);
        var host = Configurator.AppContext.MainHost;
        host.Dispatcher.Invoke(() => host.ContentSource = host.LoginLink.Source);
    }
}
