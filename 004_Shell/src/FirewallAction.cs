/// <summary>What the VPN's packet filter does with a packet no rule decides.</summary>
internal enum FirewallAction
{
    Allow,
    Deny,
}
