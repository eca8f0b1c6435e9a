/// <summary>Which end of the serial bridge the virtual COM port driver plays.</summary>
internal enum PeerRole
{
    Client,
    Server,
}
