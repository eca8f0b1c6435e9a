using Tools.DeviceConnection.WebRtc;

/// <summary>The session's remote feature views: the screen display and the window it shows in.</summary>
internal partial interface IEditorHost
{
    void AddFeature(object feature);
    object GetFeature();
    object GetDisplay();
    object GetRemoteDesktopControl();
    /// <summary>The session's audio call, if one is made.</summary>
    RemoteAudioCall RemoteAudioCall { get; }
}
