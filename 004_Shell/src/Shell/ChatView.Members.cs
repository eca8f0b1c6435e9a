namespace Shell
{
    internal sealed partial class ChatView
    {
        /// <summary>The chat panel's view (ChatPanel.xaml) shows its send button and status line.</summary>
        public ChatView() : this(false) { }
    }
}
