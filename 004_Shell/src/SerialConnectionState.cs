/// <summary>
/// The state of a virtual serial port session. The base view model names the states by what the
/// user sees (Disconnected … Disconnecting), SerialPortConnection by its handlers (Idle, Active,
/// Virtual): one type, the second names standing for the same values.
/// </summary>
internal enum SerialConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    Idle = Disconnected,
    Active = Connected,
    Virtual = Disconnecting,
}
