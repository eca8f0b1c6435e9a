/// <summary>The initiator members VpnConnectionBase's callers use (Item3), over its own.</summary>
internal abstract partial class VpnConnectionBase
{
    public abstract TrafficMonitor qualityData { get; }

    public abstract void ToggleConnection();

    /// <summary>Starts connecting unless already connecting or connected.</summary>
    public void Start()
    {
        if (IsConnectAction)
        {
            ToggleConnection();
        }
    }

    public void ToggleVPN() => ToggleConnection();

    public void Disconnect(bool userDetected) => SetEnabled(userDetected);

    public void AddConnectionStateHandler(ObjectHandler handler) => AddStateChanged(handler);

    public void RemoveConnectionStateHandler(ObjectHandler handler) => RemoveStateChanged(handler);
}
