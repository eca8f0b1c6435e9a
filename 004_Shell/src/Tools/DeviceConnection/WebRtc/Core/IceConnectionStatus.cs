namespace Tools.DeviceConnection.WebRtc.Core
{
  /// <summary>The page's RTCIceConnectionState, by name.</summary>
  public enum IceConnectionStatus
  {
    New,
    Checking,
    Connected,
    Completed,
    Failed,
    Disconnected,
    Closed,
  }
}
