sealed partial class AppSceneViewModelStub
{
    public object GetRemoteAudioCall() => RemoteAudioCall;
}
