using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.Jwk;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using LegacyRouterConfigurator.Login;

internal sealed partial class ClientOptions
{
    /// <summary>Shows the identity provider's sign-in page at the URL (the system browser).</summary>
    public Action<string> OpenBrowser { get; set; } = url => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
}

/// <summary>
/// An external sign-in (OIDC authorization code with PKCE, or a refresh token) at the request's
/// identity provider. The user signs in in the browser; the provider redirects to its RedirectURI
/// on this machine, where the session listens. Completion is reported with the provider's access
/// token (detail), the client it was issued to (source) and the provider's domain (correlation id).
/// </summary>
internal sealed class LoginSession
{
    private readonly global::LoginRequest request;
    private readonly ClientOptions options;
    private readonly string refreshToken;
    private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
    private EventHandler<SessionStatusArgs> statusChanged;
    private EventHandler<OperationEventArgs> completed;

    /// <param name="owner">The window the sign-in runs for (the browser opens on its own).</param>
    public LoginSession(global::LoginRequest request, SessionPrompt prompt, object owner, ClientOptions options, string refreshToken)
    {
        this.request = request;
        this.options = options;
        this.refreshToken = refreshToken;
    }

    public void AddStatusHandler(EventHandler<SessionStatusArgs> handler) => statusChanged += handler;

    public void RemoveStatusHandler(EventHandler<SessionStatusArgs> handler) => statusChanged -= handler;

    public void AddCompletedHandler(EventHandler<OperationEventArgs> handler) => completed += handler;

    public void RemoveCompletedHandler(EventHandler<OperationEventArgs> handler) => completed -= handler;

    public void Cancel() => cancellation.Cancel();

    public async Task RunAsync()
    {
        GrantType grant = refreshToken == null ? GrantType.ByAuthorizationCode : GrantType.ByRefreshToken;
        statusChanged?.Invoke(this, new SessionStatusArgs(grant));
        IdentityProviderInfo provider = request.Provider;
        OperationEventArgs outcome;
        try
        {
            var client = new OidcClient(new OidcClientOptions
            {
                ClientId = provider.ClientID,
                Scope = provider.Scope,
                RedirectUri = provider.RedirectURI,
                LoadProfile = false,
                Browser = new LoopbackBrowser(options.OpenBrowser),
                ProviderInformation = new ProviderInformation
                {
                    IssuerName = new Uri(provider.AuthorizationEndpoint).GetLeftPart(UriPartial.Authority),
                    AuthorizeEndpoint = provider.AuthorizationEndpoint,
                    TokenEndpoint = provider.TokenEndpoint,
                    KeySet = new JsonWebKeySet(),
                },
            });
            var extra = new Parameters();
            if (!string.IsNullOrEmpty(provider.Audience)) extra.Add("audience", provider.Audience);
            string accessToken, error;
            if (grant == GrantType.ByRefreshToken)
            {
                var result = await client.RefreshTokenAsync(refreshToken, extra, null, cancellation.Token);
                (accessToken, error) = (result.AccessToken, result.IsError ? result.Error : null);
            }
            else
            {
                if (!string.IsNullOrEmpty(request.LoginHint)) extra.Add("login_hint", request.LoginHint);
                var result = await client.LoginAsync(new Duende.IdentityModel.OidcClient.LoginRequest { FrontChannelExtraParameters = extra }, cancellation.Token);
                (accessToken, error) = (result.AccessToken, result.IsError ? result.Error : null);
            }
            outcome = cancellation.IsCancellationRequested ? new OperationEventArgs(grant, OperationEventArgs.Outcome.Cancelled, error)
                : error != null ? new OperationEventArgs(grant, OperationEventArgs.Outcome.Failed, error)
                : new OperationEventArgs(grant, OperationEventArgs.Outcome.Succeeded, string.Empty, accessToken, provider.ClientID, provider.DomainID);
        }
        catch (OperationCanceledException e)
        {
            outcome = new OperationEventArgs(grant, OperationEventArgs.Outcome.Cancelled, e.Message);
        }
        catch (Exception e) when (e is HttpListenerException || e is UriFormatException || e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
        {
            outcome = new OperationEventArgs(grant, OperationEventArgs.Outcome.Failed, e.Message);
        }
        completed?.Invoke(this, outcome);
    }

    /// <summary>Opens the sign-in page and waits for the provider's redirect to the loopback RedirectURI.</summary>
    private sealed class LoopbackBrowser : IBrowser
    {
        private readonly Action<string> open;

        public LoopbackBrowser(Action<string> open) => this.open = open;

        public async Task<BrowserResult> InvokeAsync(BrowserOptions browserOptions, CancellationToken cancellationToken)
        {
            using var listener = new HttpListener();
            listener.Prefixes.Add(browserOptions.EndUrl.EndsWith("/") ? browserOptions.EndUrl : browserOptions.EndUrl + "/");
            listener.Start();
            Task<HttpListenerContext> redirect = listener.GetContextAsync();
            open(browserOptions.StartUrl);
            Task ended = await Task.WhenAny(redirect, Task.Delay(browserOptions.Timeout, cancellationToken));
            if (ended != redirect)
            {
                return new BrowserResult { ResultType = cancellationToken.IsCancellationRequested ? BrowserResultType.UserCancel : BrowserResultType.Timeout };
            }
            HttpListenerContext context = redirect.Result;
            byte[] page = Encoding.UTF8.GetBytes("<html><body>You can close this window.</body></html>");
            context.Response.ContentType = "text/html";
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();
            return new BrowserResult { ResultType = BrowserResultType.Success, Response = context.Request.Url.AbsoluteUri };
        }
    }
}
