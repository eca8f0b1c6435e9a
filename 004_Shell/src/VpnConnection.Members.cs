/// <summary>The initiator members (Item3) of the VPN connection that never connects: all do nothing.</summary>
internal sealed partial class VpnConnection
{
    public TrafficMonitor qualityData => null;

    public void Start()
    {
    }

    public void ToggleVPN()
    {
    }

    public void Disconnect(bool userDetected) => Disconnect();

    public bool TryHandleEvent(ChannelEvent channelEvent, object data) => TryApplyRoute(channelEvent, data);

    public void AddConnectionStateHandler(ObjectHandler handler) => AddStatusChangedHandler(handler);

    public void RemoveConnectionStateHandler(ObjectHandler handler) => RemoveStatusChangedHandler(handler);
}
