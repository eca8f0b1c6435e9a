using System;
using LegacyRouterConfigurator.Login;

/// <summary>What an external (OIDC) sign-in asks for: the identity provider and, optionally, the user's e-mail as a hint.</summary>
internal sealed partial class LoginRequest
{
    public LoginRequest(IdentityProviderInfo provider, string loginHint)
    {
        Provider = provider;
        LoginHint = loginHint;
    }

    public IdentityProviderInfo Provider { get; }

    public string LoginHint { get; }
}

/// <summary>The outcome of an external (OIDC) sign-in. Nothing reads it.</summary>
internal sealed partial class LoginResult
{
}

/// <summary>Whether the sign-in may show the identity provider's page to the user.</summary>
internal enum SessionPrompt
{
    Interactive,
}

/// <summary>A sign-in session's step: which grant it is running.</summary>
internal sealed class SessionStatusArgs : EventArgs
{
    private readonly GrantType grantType;

    public SessionStatusArgs(GrantType grantType) => this.grantType = grantType;

    public GrantType GetGrantType() => grantType;
}
