using Newtonsoft.Json;

namespace Tools.DeviceConnection.WebRtc.Core
{
  /// <summary>
  /// Sdp carries the full session description text unchanged between both sides.
  /// </summary>
  public class RtcOffer
  {
    /// <summary>
    /// RTC establishment SDP protocol negotiation string
    /// </summary>
    public string Sdp { get; set; }
  }
}
