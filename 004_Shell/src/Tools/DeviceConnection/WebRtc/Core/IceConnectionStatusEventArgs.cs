using System;

namespace Tools.DeviceConnection.WebRtc.Core
{
  /// <summary>The ICE connection status the page reported (icestatuschanged).</summary>
  public sealed class IceConnectionStatusEventArgs : EventArgs
  {
    private readonly RtcIceConnectionStatus status;

    public IceConnectionStatusEventArgs(RtcIceConnectionStatus status)
    {
      this.status = status;
    }

    public RtcIceConnectionStatus GetStatus() => status;
  }
}
