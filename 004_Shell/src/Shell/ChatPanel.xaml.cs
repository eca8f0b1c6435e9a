/*
 * Hosts a chat view and a chat log in a two-column grid and shows or hides the chat column.
 * SetDevice points both controls at a session and rebuilds the log's view model. The Device setter
 * wires log commands, new messages and send requests to Toggle only when the session's device info
 * enables remote-access chat. Toggle flips the visibility flag, stores or restores the chat column
 * width, and then raises Toggled.
 */
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// Interaction logic for ChatPanel.xaml
    /// </summary>
    internal sealed partial class ChatPanel
    {
        #region Delegates

        internal delegate void ToggleHandler();

        #endregion

        private DeviceViewModel3 viewModel;
        private RemoteDeviceSession currentDevice;
        bool isChatVisible;
        public ToggleHandler Toggled;
        /// <summary>
        /// Pixel width restored when the chat reopens; it starts at 200 and is refreshed from the
        /// column each time the chat is hidden.
        /// </summary>
        private double chatWidth = 200;

        public ChatPanel()
        {
            InitializeComponent();

            // Focuses the input box whenever it becomes visible, so opening the chat puts the
            // cursor straight into it.
            chatView.inputBox.IsVisibleChanged += (sender, args) =>
            {
                if (args.NewValue as bool? == true)
                {
                    chatView.inputBox.Focus();
                }
            };

        }

        public void SetDevice(RemoteDeviceSession device)
        {
            Device = device;
            DataContext = device;

            // The old view model is disposed before it is replaced; a null device leaves the log
            // with no data context.
            viewModel?.Dispose();
            viewModel = device == null ? null : new DeviceViewModel3(device);

            chatLog.DataContext = viewModel;
        }

        public RemoteDeviceSession Device
        {
            get
            {
                RemoteDeviceSession result;
                result = currentDevice;
                return result;
            }
            set
            {
                currentDevice = value;
                chatView.Device = value;
                chatLog.Device = value;
                // Handlers are always removed before any are added, so repeated assignments never
                // subscribe Toggle or OnMessageAdded twice.
                chatLog.Command -= Toggle;
                chatView.MessageAdded -= OnMessageAdded;
                chatView.SendRequested -= Toggle;
                if (Device != null && Device.DeviceInfo.IsRemoteAccessChat)
                {
                    chatLog.Command += Toggle;
                    chatView.MessageAdded += OnMessageAdded;
                    chatView.SendRequested += Toggle;
                }
            }
        }

        /// <summary>
        /// An arriving message opens a hidden chat but never closes an open one.
        /// </summary>
        void OnMessageAdded()
        {
            if (!isChatVisible)
            {
                Toggle();
            }
        }

        public void Toggle()
        {
            isChatVisible = !isChatVisible;
            chatView.Visibility = isChatVisible ? Visibility.Visible : Visibility.Collapsed;
            splitter.Visibility = isChatVisible ? Visibility.Visible : Visibility.Collapsed;
            if (!isChatVisible)
            {
                // Saves the width before collapsing the column to zero, so a width the user
                // dragged with the splitter comes back on the next toggle.
                chatWidth = rightColumn.Width.Value;
                leftColumn.Width = new GridLength(1, GridUnitType.Star);
                rightColumn.Width = new GridLength(0);
            }
            else
            {
                leftColumn.Width = new GridLength(1, GridUnitType.Star);
                rightColumn.Width = new GridLength(chatWidth);
            }

            Toggled?.Invoke();
        }
    }
}
