using Tools.DeviceConnection.WebRtc;

/// <summary>
/// The session's remote features: its screen display (RemoteDisplay) and the feature window the
/// screen is shown in (added by the connection view, which makes the display with it).
/// </summary>
sealed partial class AppSceneViewModelStub
{
    private readonly RemoteDeviceSession session;
    private RemoteDisplay? display;
    private object? feature;

    public AppSceneViewModelStub(RemoteDeviceSession session)
    {
        this.session = session;
    }

    /// <summary>The feature window is the screen's view: the display is made with it.</summary>
    public void AddFeature(object feature)
    {
        this.feature = feature;
        display ??= new RemoteDisplay(session);
    }

    public object GetFeature() => feature!;

    public object GetDisplay() => display!;

    public object GetRemoteDesktopControl() => feature!;

    /// <summary>The audio call, when the audio job makes one for the session.</summary>
    public RemoteAudioCall RemoteAudioCall { get; set; } = null!;
}
