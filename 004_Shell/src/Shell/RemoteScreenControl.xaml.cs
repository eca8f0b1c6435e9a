using System;
using System.Windows;
using System.Windows.Media;

namespace Shell
{
    /// <summary>
    /// The remote screen view: shows the session's RemoteDisplay frame, its desktop sessions and
    /// the toolbar the pop-out window copies.
    /// </summary>
    internal sealed partial class RemoteScreenControl
    {
        private RemoteDeviceSession? device;
        private RemoteDisplay? display;
        private int savedScaleIndex;

        public RemoteScreenControl()
        {
            InitializeComponent();
            CompositionTarget.Rendering += (_, _) =>
            {
                if (display != null && !ReferenceEquals(Screen.Source, display.FrameBitmap))
                {
                    Screen.Source = display.FrameBitmap;
                }
            };
        }

        /// <summary>Raised when the user asks for the chat (ChatPanel toggles it).</summary>
        public Action? Command;

        public Action? OpenChatRequested;

        /// <summary>Raised by the dock / pop-out indicator (RemoteChatPanel toggles the full-screen pop-out).</summary>
        public Action? PopoutRequested;

        /// <summary>Set while a scale index is copied from the docked view, not chosen by the user.</summary>
        public bool IsSyncingSelection { get; set; }

        /// <summary>Set while RemoteDisplay selects the active desktop session itself.</summary>
        public bool RDSessionToggle { get; set; }

        public RemoteDeviceSession? Device
        {
            get => device;
            set
            {
                device = value;
                display = value?.RemoteFeatures.GetDisplay() as RemoteDisplay;
                OpenChatRequested = () => Command?.Invoke();
                if (display != null)
                {
                    display.Initialized = () => Dispatcher.BeginInvoke(new Action(() => SetDisplaySize(display.DisplayWidth, display.DisplayHeight)));
                    display.DeviceSettings = OnDeviceSettingsChanged;
                    ActionBar.DataContext = display;
                }

                (value?.RemoteFeatures.GetFeature() as FeatureWindow)?.Attach(this);
            }
        }

        public void SetDisplaySize(int width, int height)
        {
            Screen.Width = width;
            Screen.Height = height;
        }

        public void OnDeviceSettingsChanged(CursorInfo cursor)
        {
            Screen.InvalidateVisual();
        }

        private void OnPopoutClick(object sender, System.Windows.Input.MouseButtonEventArgs e) => PopoutRequested?.Invoke();

        public void SaveState()
        {
            savedScaleIndex = ScaleSelector.SelectedIndex;
        }

        public void RestoreState()
        {
            ScaleSelector.SelectedIndex = savedScaleIndex;
        }
    }
}
