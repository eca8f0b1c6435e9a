using System;
using System.Windows;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;

namespace Configurator
{
    /// <summary>The main window: the router page (start), settings, and the sign-in pages.</summary>
    public partial class MainWindow : ModernWindow, IMessageHost
    {
        public MainWindow()
        {
            InitializeComponent();
            Navigation = new PageNavigator(this, new Uri("/src/Host/RouterPage.xaml", UriKind.Relative));
            LoginLink = new Link { DisplayName = StringLookup.Get(452199899), Source = new Uri("/src/Host/LoginPage.xaml", UriKind.Relative) };
            ExternalLoginLink = new Link { DisplayName = string.Empty, Source = new Uri("/src/Host/ExternalLoginPage.xaml", UriKind.Relative) };
            MenuLinks.Add(new Link { DisplayName = "Router", Source = Navigation.StartPage });
            MenuLinks.Add(new Link { DisplayName = "Settings", Source = new Uri("/src/Host/SettingsPage.xaml", UriKind.Relative) });
            MenuLinks.Add(LoginLink);
            ContentSource = Navigation.StartPage;
        }

        public PageNavigator Navigation { get; }

        /// <summary>The sign-in page (user name or e-mail and password).</summary>
        internal Link LoginLink { get; }

        /// <summary>The sign-in page of an external identity provider.</summary>
        internal Link ExternalLoginLink { get; }

        public void ShowMessage(string message, MessageBoxImage image) => AppContext.Dialogs.Show(message, image);

        /// <summary>Shows the resource text of <paramref name="key"/> (the key itself if there is none).</summary>
        public void ShowMessage(string key) =>
            ShowMessage(LocalizationResources.AppResources.ResourceManager.GetString(key) ?? key, MessageBoxImage.Information);

        public bool Ask(string title, string question, MessageBoxImage image) => AppContext.Dialogs.Show(question, title, image);

        public void ShowNotification(string message) => ShowMessage(message, MessageBoxImage.Information);

        public void BringToFront()
        {
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>Moves the main window between its pages.</summary>
        public sealed class PageNavigator
        {
            private readonly MainWindow window;

            public PageNavigator(MainWindow window, Uri startPage)
            {
                this.window = window;
                StartPage = startPage;
            }

            public Uri StartPage { get; }

            public void NavigateTo(Uri page) => window.ContentSource = page;
        }
    }
}
