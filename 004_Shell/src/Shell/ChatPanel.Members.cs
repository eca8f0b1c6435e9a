namespace Shell
{
    internal sealed partial class ChatPanel
    {
        /// <summary>The remote screen view of this panel.</summary>
        public RemoteScreenControl Desktop => chatLog;
    }
}
