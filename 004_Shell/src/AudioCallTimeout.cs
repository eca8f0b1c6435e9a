using System.Linq;
using System.Threading.Tasks;
using Shell;
using Tools.DeviceConnection.WebRtc;

/// <summary>The audio call's signalling through the device session (ChannelEvent.AudioCall*).</summary>
internal sealed class AudioCallTimeout : ClientBase2
{
    private readonly RemoteDeviceSession device;
    private readonly RemoteAudioCall call;

    public AudioCallTimeout(RemoteDeviceSession device, RemoteAudioCall call)
    {
        this.device = device;
        this.call = call;
        device.AddStatusChangedHandler(OnMessage);
    }

    public override Task SendOfferAsync(TextValue offer, FileSelection configuration)
    {
        var servers = configuration.GetFiles().Select(s => new IceServer { Address = s.GetServerAddress(), Username = s.Username, Password = s.Password }).ToArray();
        return Task.Run(() => device.Send(ChannelEvent.AudioCallOffer, new Offer { Sdp = offer.Text, IceServers = servers }));
    }

    public override Task SendIceCandidateAsync(TextToken candidate)
    {
        return Task.Run(() => device.Send(ChannelEvent.AudioCallCandidate, new Candidate { Text = candidate.Text, SdpMLineIndex = candidate.GetLength() }));
    }

    public override void Ping() => device.Send(ChannelEvent.AudioCallHangup, null);

    private void OnMessage(object? sender, DataEventArgs e)
    {
        switch (e.Message.Header.Event)
        {
            case ChannelEvent.AudioCallAnswer:
                RaiseNotified(new TextValue(e.Message.Read<Offer>().Sdp));
                break;
            case ChannelEvent.AudioCallCandidate:
                var candidate = e.Message.Read<Candidate>();
                RaiseResponded(new TextToken(candidate.Text, candidate.SdpMLineIndex));
                break;
            case ChannelEvent.AudioCallToggle:
                RaiseRefreshed();
                break;
        }
    }

    internal sealed class Offer
    {
        public string Sdp;
        public IceServer[] IceServers;
    }

    internal sealed class Candidate
    {
        public string Text;
        public int SdpMLineIndex;
    }

    internal sealed class IceServer
    {
        public string Address;
        public string Username;
        public string Password;
    }
}
