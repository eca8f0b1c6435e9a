namespace Shell
{
    internal sealed partial class ChatPanel
    {
        /// <summary>
        /// Run by the audio page's host (WebViewHost) once the page has loaded: a call that was on is
        /// started again on the new page.
        /// </summary>
        public void RestoreCall()
        {
            if (Device?.RemoteFeatures.RemoteAudioCall is { IsEnabled: true } call)
                _ = call.StartAsync();
        }
    }
}
