/// <summary>Starts a request and tells its outcome as a Marker (ProtocolLauncher: the settings applet).</summary>
internal interface IRequestFactory
{
    Marker CreateRequest();
}
