/*
 * Shows a session's chat history and sends what the user types. Setting Device moves the
 * ChatMessageReceived subscription to the new session. Received messages are queued onto the UI
 * dispatcher, labelled according to the session's protocol version, appended to the history and
 * announced through MessageAdded. Pressing Enter sends the input as a chat message, raises
 * MessageSent and echoes it under the current user's name. The send button only raises
 * SendRequested, leaving its handling to subscribers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Shell
{
    /// <summary>
    /// Interaction logic for ChatView.xaml
    /// </summary>
    internal sealed partial class ChatView
    {
        #region Delegates

        internal delegate void SendHandler();
        internal delegate void MessageSentHandler(string message);
        internal delegate void MessageAddedHandler();

        #endregion

        private RemoteDeviceSession device;
        public MessageAddedHandler MessageAdded;
        public SendHandler SendRequested;
        public MessageSentHandler MessageSent;

        /// <summary>
        /// hideControls collapses the send button and status text, leaving the history and input
        /// box in place.
        /// </summary>
        public ChatView(bool hideControls)
        {
            InitializeComponent();

            if (hideControls)
            {
                sendButton.Visibility = Visibility.Collapsed;
                statusText.Visibility = Visibility.Collapsed;
            }
        }

        public RemoteDeviceSession Device
        {
            get
            {
                RemoteDeviceSession result;
                result = device;
                return result;
            }

            set
            {
                // Each assignment detaches this view from the previous session's chat event and
                // subscribes it once to the new non-null session.
                if (device != null)
                {
                    device.UIFeatures.ChatMessageReceived -= OnChatMessageReceived;
                }
                device = value;
                if (device != null)
                {
                    device.UIFeatures.ChatMessageReceived += OnChatMessageReceived;
                }
            }
        }

        private void OnChatMessageReceived(string participant, string message)
        {
            // Work is queued on the history box's dispatcher so the controls are touched on their
            // own thread; the device field is read when the queued work runs, not when the event
            // fired.
            historyBox.Dispatcher.BeginInvoke(new Action(delegate
            {
                // Participants are recorded only when the session shows them, and each name only
                // once.
                if (device.ShowChatParticipants && !device.ChatParticipants.Contains(participant))
                {
                    device.ChatParticipants.Add(participant);
                }
                string displayName;
                // From protocol version 1015 the participant string alone is the label; older
                // sessions use the device name plus " <participant>" when it isn't blank, e.g.
                // device "D" and participant "x" give "D <x>: hi".
                if (device.ProtocolVersion >= 1015)
                {
                    displayName = participant;
                }
                else
                {
                    displayName = device.DeviceName + (string.IsNullOrWhiteSpace(participant) ? string.Empty : " <" + participant + ">");
                }
                historyBox.AppendText($"{displayName}{": "}{message}{Environment.NewLine}");
                historyScroll.ScrollToEnd();
                MessageAdded?.Invoke();
            }));
        }

        public void AppendMessage(string message)
        {
            // Echoes the local user's own message and clears the input box for the next one.
            historyBox.AppendText($"{AppBootstrapper.UserInfo.Username}{": "}{(message)}{Environment.NewLine}");
            historyScroll.ScrollToEnd();
            inputBox.Text = string.Empty;
        }

        private void OnSendClick(object sender, RoutedEventArgs e)
        {
            SendRequested?.Invoke();
        }

        private void OnInputKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter sends, even when the text is empty; the text is read before AppendMessage
            // clears the box.
            if (e.Key == Key.Enter)
            {
                var message = new NameValuePair();
                message.Value = inputBox.Text;
                // The text travels as the value of a name-value pair whose name is left unset.
                device.Send(ChannelEvent.ChatMessage, message, SendOptions.None);
                MessageSent?.Invoke(message.Value);
                AppendMessage(inputBox.Text);
            }
        }
    }
}
