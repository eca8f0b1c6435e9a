using System.IO.Ports;

/// <summary>What the virtual COM port driver is asked to set up: a local port bridged to the
/// device's serial bridge over TCP, with the line settings the device applies.</summary>
internal sealed class ConnectRequest
{
    public PeerRole Role { get; set; }
    public string PortName { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public int Port { get; set; }
    public App.AudioDevices.DataPortMode Encapsulation { get; set; }
    public int NagleAlgorithm { get; set; }
    public int StrictedBaudRate { get; set; }
    public int BaudRate { get; set; }
    public int DataBits { get; set; }
    public Parity Parity { get; set; }
    public StopBits StopBits { get; set; }
    public App.AudioDevices.FlowControl FlowControl { get; set; }
    public int ConfigFlags { get; set; }
    public int Reserved { get; set; }
}
