/// <summary>A session's VPN initiator; the VPN parts derive from it.</summary>
internal partial class Item3
{
    public virtual VpnStatus vpnStatus => default;

    public virtual void Disconnect(bool userRequested)
    {
    }

    public virtual void Dispose()
    {
    }
}
