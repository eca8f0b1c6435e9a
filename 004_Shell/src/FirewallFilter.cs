using System.Collections.Generic;

/// <summary>
/// The VPN's local packet filter, built to match the policy sent to the peer: inbound and outbound
/// rules, and the action for packets no rule decides.
/// </summary>
internal sealed class FirewallFilter
{
    private readonly FirewallAction defaultAction;
    private readonly List<FirewallRule> inboundRules;
    private readonly List<FirewallRule> outboundRules;

    public FirewallFilter(FirewallAction defaultAction, List<FirewallRule> inboundRules, List<FirewallRule> outboundRules)
    {
        this.defaultAction = defaultAction;
        this.inboundRules = inboundRules;
        this.outboundRules = outboundRules;
    }

    public bool IsInboundAllowed(byte[] buffer, int offset, int length, uint[] localAddresses, RuleFlags flags) => Decide(inboundRules);

    public bool IsOutboundAllowed(byte[] buffer, int offset, int length, uint[] remoteAddresses, RuleFlags flags) => Decide(outboundRules);

    // A rule carries no match fields, so none decides a packet: the default action does.
    private bool Decide(List<FirewallRule> rules) => defaultAction == FirewallAction.Allow;
}
