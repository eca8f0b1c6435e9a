using System.Globalization;

/// <summary>
/// The virtual COM port driver's setup: installs a port bridged to the device and releases ports
/// (also those a previous run left behind).
/// </summary>
internal sealed class PortReleaser : IDriverSetup
{
    public void Install(ConnectRequest request)
    {
        var settings = string.Join(
            ",",
            ((int)request.Encapsulation).ToString(CultureInfo.InvariantCulture),
            request.BaudRate.ToString(CultureInfo.InvariantCulture),
            request.DataBits.ToString(CultureInfo.InvariantCulture),
            request.Parity.ToString(),
            request.StopBits.ToString(),
            request.FlowControl.ToString());
        VirtualComDriver.Install(request.PortName, request.Address, request.Port, settings);
    }

    public void SelectPort(string portName)
    {
        VirtualComDriver.Remove(portName);
    }
}
