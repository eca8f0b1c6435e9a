using System;
using Configurator;
using LegacyRouterConfigurator.Login;

/// <summary>
/// The server half of LoginViewModel: the password sign-in, the identity-provider lookup and the
/// exchange of an identity provider's token for the management server's token.
/// </summary>
internal sealed partial class LoginViewModel
{
    private static LoginViewModel shared;

    /// <summary>The one view model of the session's sign-in pages (it is the session's observer).</summary>
    internal static LoginViewModel Shared => shared ??= new LoginViewModel(Configurator.AppContext.Session);

    /// <summary>
    /// Asks the server for a token with a password (and the verification code, once asked for);
    /// the token, or null with the code saying why.
    /// </summary>
    private string RequestToken(object credentials, out ValidationCode code)
    {
        ApiResponse<TokenResponse> response = _ApiClient.Post<TokenResponse>("api/login", credentials);
        code = response.Status switch
        {
            ResponseStatus.Ok => response.Data?.Status ?? ValidationCode.None,
            ResponseStatus.Unauthorized => ValidationCode.InvalidCredentials,
            _ => ValidationCode.ServiceUnavailable,
        };
        return response.Status == ResponseStatus.Ok ? response.Data?.Token : null;
    }

    /// <summary>The identity provider of the domain and user at providerUrl; null when they sign in with a password.</summary>
    private IdentityProviderInfo FetchIdentityProvider(string providerUrl)
    {
        ApiResponse<IdentityProviderInfo> response = _ApiClient.Get<IdentityProviderInfo>(providerUrl);
        return response.Status == ResponseStatus.Ok ? response.Data : null;
    }

    /// <summary>
    /// Exchanges the identity provider's token (issued to <paramref name="source"/>, for the domain
    /// <paramref name="correlationId"/>) for the management server's token; null with the reason on failure.
    /// </summary>
    private JwtToken TryConnectToDevice(string detail, string source, Guid? correlationId, out FailureReason failureReason, string verificationCode)
    {
        ApiResponse<TokenResponse> response = _ApiClient.Post<TokenResponse>("api/login/external",
            new { Token = detail, Source = source, DomainId = correlationId, VerificationCode = verificationCode });
        failureReason = response.Status switch
        {
            ResponseStatus.Ok => FailureReason.None,
            ResponseStatus.Unauthorized => FailureReason.InvalidCredentials,
            ResponseStatus.Forbidden => FailureReason.AccessDenied,
            _ => FailureReason.ServiceUnavailable,
        };
        return response.Status == ResponseStatus.Ok && response.Data?.Token != null ? new JwtToken(response.Data.Token) : null;
    }

    /// <summary>The server's answer to a sign-in: a token, or the state that keeps it back.</summary>
    private sealed class TokenResponse
    {
        public string Token { get; set; }
        public ValidationCode Status { get; set; }
    }
}

/// <summary>A password sign-in by user name (the body of the token request).</summary>
internal sealed class UsernameCredentials<TDomain, TUsername, TPassword, TVerificationCode, TClient>
{
    public UsernameCredentials(TDomain domain, TUsername username, TPassword password, TVerificationCode verificationCode, TClient client)
    {
        Domain = domain;
        Username = username;
        Password = password;
        VerificationCode = verificationCode;
        Client = client;
    }

    public TDomain Domain { get; }
    public TUsername Username { get; }
    public TPassword Password { get; }
    public TVerificationCode VerificationCode { get; }
    public TClient Client { get; }
}

/// <summary>A password sign-in by e-mail address (the body of the token request).</summary>
internal sealed class EmailCredentials<TDomain, TEmail, TPassword, TVerificationCode, TClient>
{
    public EmailCredentials(TDomain domain, TEmail email, TPassword password, TVerificationCode verificationCode, TClient client)
    {
        Domain = domain;
        Email = email;
        Password = password;
        VerificationCode = verificationCode;
        Client = client;
    }

    public TDomain Domain { get; }
    public TEmail Email { get; }
    public TPassword Password { get; }
    public TVerificationCode VerificationCode { get; }
    public TClient Client { get; }
}

/// <summary>Why a password sign-in gave no token.</summary>
internal enum ValidationCode
{
    None,
    InvalidCredentials,
    VerificationCodeRequired,
    InvalidVerificationCode,
    AccountLocked,
    PasswordExpired,
    ServiceUnavailable,
}

/// <summary>Why an identity provider's token gave no server token.</summary>
internal enum FailureReason
{
    None,
    InvalidCredentials,
    AccessDenied,
    ServiceUnavailable,
}

/// <summary>The sign-in page shown: identifier (e-mail or user name) and password or identity provider.</summary>
internal enum LoginMode
{
    EmailExternal,
    EmailInternal,
    UsernameExternal,
    UsernameInternal,
}
