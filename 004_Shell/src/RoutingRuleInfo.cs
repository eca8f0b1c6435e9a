/// <summary>A route the peer asks the client to add while the VPN is up.</summary>
internal partial struct RoutingRuleInfo
{
    [Length(0)]
    public string destination;
    [Length(1)]
    public string netmask;
    [Length(2)]
    public string gateway;
}
