/*
 * Describes one ICE server whose values are set only through the constructor and serialized under
 * lowercase JSON names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Tools.DeviceConnection.WebRtc.Core
{
  /// <summary>
  /// Represents RTCIceServer as per: https://developer.mozilla.org/en-US/docs/Web/API/RTCIceServer
  /// </summary>
  public class RtcIceServer
  {
    [JsonProperty("urls")]
    public string[] Urls { get; private set; }

    [JsonProperty("username")]
    public string Username { get; private set; }

    [JsonProperty("credential")]
    public string Credential { get; private set; }

    /// <summary>
    /// A server given only urls keeps a null username and credential, which Newtonsoft's default
    /// settings still write as nulls.
    /// </summary>
    public RtcIceServer(string[] urls, string username = null, string credential = null)
    {
      this.Urls = urls;
      this.Username = username;
      this.Credential = credential;
    }
  }
}
