/*
 * Groups the identity provider settings a login needs: client id, audience, authorization, token
 * and revocation endpoints, redirect URI, code challenge method, scope and optional domain id.
 */
namespace LegacyRouterConfigurator.Login;

using System;

internal class IdentityProviderInfo
{
    public string ClientID { get; set; }
    public string Audience { get; set; }
    public string AuthorizationEndpoint { get; set; }
    public string TokenEndpoint { get; set; }
    public string TokenRevokationEndpoint { get; set; }
    public string RedirectURI { get; set; }
    public string CodeChallengeMethod { get; set; }
    public string Scope { get; set; }
    public Guid? DomainID { get; set; }
}
