/*
 * Wraps a single IceConnectionStatus value in an object for JSON exchange.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Tools.DeviceConnection.WebRtc.Core
{
  /// <summary>
  /// Represents RtcIceConnectionState: https://developer.mozilla.org/en-US/docs/Web/API/RTCIceConnectionState
  /// </summary>
  public class RtcIceConnectionStatus
  {
    /// <summary>
    /// The converter writes and reads the enum by member name instead of its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public IceConnectionStatus ConnectionStatus { get; set; }
  }
}
