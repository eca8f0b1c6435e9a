/// <summary>The virtual COM port driver: installs a port bridged to the device and releases it.</summary>
internal interface IDriverSetup
{
    void Install(ConnectRequest request);

    /// <summary>Releases (removes) the named virtual port.</summary>
    void SelectPort(string portName);
}
