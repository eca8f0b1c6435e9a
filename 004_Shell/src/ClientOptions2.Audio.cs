using Tools.DeviceConnection.WebRtc;

internal sealed partial class ClientOptions2
{
    /// <summary>
    /// The management API of a cloud connection (set by the connection flow); the audio call gets
    /// its ICE servers from it. A session without it has no audio call.
    /// </summary>
    public IRequestClient ManagementApi { get; set; }

    /// <summary>The audio call's page runs in WebView2, which the client has on Windows only.</summary>
    public bool IsWindows => System.OperatingSystem.IsWindows();

    private RemoteAudioCall CreateAudioCall(RemoteDeviceSession session) =>
        ManagementApi == null ? null : new RemoteAudioCall(session, new ServiceBase(ManagementApi));
}
