/// <summary>The session's audio call as the audio page's host reads it (WebViewHost).</summary>
internal partial interface IEditorHost
{
    object GetRemoteAudioCall();
}
