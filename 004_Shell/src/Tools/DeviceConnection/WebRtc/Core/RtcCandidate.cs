using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Tools.DeviceConnection.WebRtc.Core
{
  /// <summary>
  /// Represents an ICE candidate as per: https://developer.mozilla.org/en-US/docs/Web/API/RTCPeerConnection/icecandidate_event
  /// </summary>
  public class RtcCandidate
  {
    public string Candidate { get; set; }

    /// <summary>
    /// Zero-based index of the media section in the session description that this candidate belongs
    /// to.
    /// </summary>
    public int SdpMLineIndex { get; set; }
  }
}
