using System;
using System.Windows;
using LocalizationResources;

namespace Shell
{
    /// <summary>
    /// The client's main window over DeviceConnectionViewModel (its DataContext): a toolbar with the
    /// user name, the notification area and the device's panels or the disconnected page.
    /// </summary>
    internal sealed partial class MainWindow2 : Window, IWindowProvider
    {
        public MainWindow2()
        {
            InitializeComponent();
        }

        /// <summary>The panels the window switches between (tab order).</summary>
        public enum PanelKind
        {
            DeviceInfo,
        }

        /// <summary>Raised when the user has acknowledged a device selection; the audio call adds its next step here.</summary>
        public event Action? DeviceSelectionAcknowledged;

        public string Username
        {
            get => UsernameText.Text;
            set => UsernameText.Text = value;
        }

        public bool ConfirmClose()
        {
            return MessageBoxHelper.ShowYesNo(LocalizationResources_Global.Disconnect, LocalizationResources_DeviceConnection.ConfirmClose, MessageKind.Question, false, string.Empty, string.Empty) == MessageBoxResult.Yes;
        }

        public NotificationBanner GetNotificationArea() => NotificationArea;

        public void SetToolbarDataContext(object context) => Toolbar.DataContext = context;

        public void SwitchPanel(PanelKind panel) => Panels.SelectedIndex = (int)panel;

        Window IWindowProvider.GetMainWindow() => this;

        /// <summary>Another start asked for the device this window holds: bring the window forward.</summary>
        void IWindowProvider.OnConnectionStateChanged()
        {
            Show();
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }
    }
}
