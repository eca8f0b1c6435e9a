namespace Shell
{
    /// <summary>
    /// The panel's call commands, as the audio page's host (WebViewHost) reaches them once the page
    /// has loaded: a call that was on is started again on the new page.
    /// </summary>
    internal sealed partial class ChatPanel
    {
        public ChatPanel ControlInterface => this;

        public ChatPanel Commands => this;

        public void RestoreCall()
        {
            if (Device?.RemoteFeatures.RemoteAudioCall is { IsEnabled: true } call)
                _ = call.StartAsync();
        }
    }
}
