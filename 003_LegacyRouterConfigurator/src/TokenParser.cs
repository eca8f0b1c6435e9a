using System;
using System.IdentityModel.Tokens.Jwt;
using LegacyRouterConfigurator.Login;

/// <summary>Reads claims from a sign-in token without validating it.</summary>
internal static class TokenParser
{
    /// <summary>The token's "exp" time, or null when the token is absent, unreadable or has none.</summary>
    public static DateTimeOffset? GetExpirationTime(JwtToken token)
    {
        if (token == null) return null;
        var handler = new JwtSecurityTokenHandler();
        if (!handler.CanReadToken(token.Token)) return null;
        JwtSecurityToken jwt = handler.ReadJwtToken(token.Token);
        return jwt.Payload.Expiration.HasValue ? DateTimeOffset.FromUnixTimeSeconds(jwt.Payload.Expiration.Value) : null;
    }
}
