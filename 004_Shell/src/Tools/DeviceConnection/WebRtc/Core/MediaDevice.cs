/*
 * Holds one media device's identifiers, label and kind, and derives two flags by comparing Kind
 * with the two kind constants; MediaDevices only wraps an array of such devices.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Tools.DeviceConnection.WebRtc.Core
{
    public class MediaDevice
    {
      //Devices
      public const string AudioInput = "audioinput";

      public const string AudioOutput = "audiooutput";

      //State
      public string DeviceId { get; set; }
      public string Kind { get; set; }
      public string Label { get; set; }
      public string GroupId { get; set; }

      //Computed Properties
      public bool IsAudioInput
      {
        get
        {
          // Plain string equality is case-sensitive, so a Kind of "AudioInput" or any other kind,
          // such as video, makes both flags false.
          return Kind == AudioInput;
        }
      }

      public bool IsAudioOutput
      {
        get
        {
          return Kind == AudioOutput;
        }
      }
    }


    /// <summary>
    /// Represents container for list of discovered MediaDevices
    /// </summary>
    public class MediaDevices
    {
      public MediaDevice[] Devices { get; set; }
    }
}
