using System;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Configurator;
using LegacyRouterConfigurator.Login;
using Newtonsoft.Json;

/// <summary>Outcome of one call to the management web API.</summary>
public enum ResponseStatus
{
    Ok,
    NoContent,
    Unauthorized,
    Forbidden,
    Error,
    ConnectionFailed,
}

/// <summary>A web API result: its status and, on success, the body read as T.</summary>
public sealed class ApiResponse<T>
{
    public ResponseStatus Status { get; set; }
    public T Data { get; set; }
}

/// <summary>Options of the management API client and of the sign-in session.</summary>
internal sealed partial class ClientOptions
{
}

/// <summary>
/// JSON client of the management web API at the server URL, through the saved proxy. It carries
/// the signed-in user's token as a bearer token, following the sign-in outcomes it observes.
/// </summary>
internal sealed partial class ApiClient : IApiClient, ILoginObserver
{
    private readonly HttpClient http;
    private readonly string certificateDir;
    private readonly ClientOptions options;
    private Uri baseAddress;

    public ApiClient(string certificateDir, string webApiUrl, ClientOptions options)
    {
        this.certificateDir = certificateDir;
        this.options = options;
        // A URL that is not absolute leaves the client without a server: its calls then fail.
        http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = IsTrusted, Proxy = new SavedProxy() });
        Uri.TryCreate(webApiUrl, UriKind.Absolute, out baseAddress);
    }

    public ApiResponse<T> Get<T>(string path) => Call<T>(HttpMethod.Get, path, null);

    public ApiResponse<T> Post<T>(string path, object body) => Call<T>(HttpMethod.Post, path, body);

    public ApiResponse<T> Put<T>(string path, object body) => Call<T>(HttpMethod.Put, path, body);

    public ApiResponse<T> Delete<T>(string path) => Call<T>(HttpMethod.Delete, path, null);

    public void OnLoginSucceeded(JwtToken token) => http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Token);

    /// <summary>Drops the token; the settings pass the new server URL here when it changes, and later calls go there.</summary>
    public void OnLoginFailed(string reason)
    {
        http.DefaultRequestHeaders.Authorization = null;
        if (Uri.TryCreate(reason, UriKind.Absolute, out Uri newAddress)) baseAddress = newAddress;
    }

    public void OnLoggedOut() => http.DefaultRequestHeaders.Authorization = null;

    private ApiResponse<T> Call<T>(HttpMethod method, string path, object body)
    {
        if (baseAddress == null) return new ApiResponse<T> { Status = ResponseStatus.ConnectionFailed };
        var request = new HttpRequestMessage(method, new Uri(baseAddress, path));
        if (body != null) request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        try
        {
            using HttpResponseMessage response = http.Send(request);
            if (response.StatusCode == HttpStatusCode.NoContent) return new ApiResponse<T> { Status = ResponseStatus.NoContent };
            if (response.StatusCode == HttpStatusCode.Unauthorized) return new ApiResponse<T> { Status = ResponseStatus.Unauthorized };
            if (response.StatusCode == HttpStatusCode.Forbidden) return new ApiResponse<T> { Status = ResponseStatus.Forbidden };
            if (!response.IsSuccessStatusCode) return new ApiResponse<T> { Status = ResponseStatus.Error };
            string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return new ApiResponse<T> { Status = ResponseStatus.Ok, Data = JsonConvert.DeserializeObject<T>(text) };
        }
        catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is TaskCanceledException)
        {
            return new ApiResponse<T> { Status = ResponseStatus.ConnectionFailed };
        }
    }

    /// <summary>
    /// The proxy the settings page saves (SettingsViewModel: ProxyType, ProxyAddress, ProxyPort and, for
    /// HTTP, ProxyUserName / ProxyPassword), read for each request: Auto is the system's proxy, None none.
    /// </summary>
    private sealed class SavedProxy : IWebProxy, ICredentials
    {
        private static ProxyMode Mode => (ProxyMode)Notifier.GetInstance().GetSetting("ProxyType", (int)ProxyMode.None);

        public ICredentials Credentials { get => this; set { } }

        public Uri GetProxy(Uri destination) => Mode switch
        {
            ProxyMode.Auto => HttpClient.DefaultProxy.GetProxy(destination),
            ProxyMode.HTTP or ProxyMode.SOCKS5 => new UriBuilder(Mode == ProxyMode.HTTP ? "http" : "socks5",
                Notifier.GetInstance().GetSetting("ProxyAddress", string.Empty), Notifier.GetInstance().GetSetting("ProxyPort", 80)).Uri,
            _ => null,
        };

        public bool IsBypassed(Uri host) => Mode == ProxyMode.Auto ? HttpClient.DefaultProxy.IsBypassed(host) : GetProxy(host) == null;

        public NetworkCredential GetCredential(Uri uri, string authType) => Mode != ProxyMode.HTTP ? null
            : new NetworkCredential(Notifier.GetInstance().GetSetting("ProxyUserName", string.Empty), Notifier.GetInstance().GetSetting("ProxyPassword", string.Empty));
    }

    /// <summary>A server certificate is trusted as usual, or when it chains to the CA imported into the certificate folder.</summary>
    private bool IsTrusted(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
    {
        string caFile = Path.Combine(certificateDir, Configurator.AppContext.CaBundleFilename);
        if (errors != SslPolicyErrors.RemoteCertificateChainErrors || !File.Exists(caFile)) return errors == SslPolicyErrors.None;
        using var custom = new X509Chain();
        custom.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        custom.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        custom.ChainPolicy.CustomTrustStore.Add(X509CertificateLoader.LoadCertificateFromFile(caFile));
        return custom.Build(certificate);
    }
}
