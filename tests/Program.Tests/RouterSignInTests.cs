using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Configurator;
using LegacyRouterConfigurator.APIClient;
using LegacyRouterConfigurator.Login;
using Xunit;

/// <summary>
/// The router configurator's sign-in to the management server and router registration (003),
/// against the management API stand-in on 127.0.0.1 (its URL in the settings). Steps that end in
/// a WPF dialog or the dispatcher are reached through the view model's own methods before them.
/// </summary>
[Collection("003 settings")]
public class RouterSignInTests : IAsyncLifetime
{
    private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "rsi-tests-" + Guid.NewGuid().ToString("N"));
    private ManagementApiStandIn.ManagementApiStandIn server;
    private SettingsViewModel settings;

    public async Task InitializeAsync()
    {
        AppPaths.DataDirectory = dataDirectory;
        server = await ManagementApiStandIn.ManagementApiStandIn.StartAsync();
        Configurator.AppContext.Session = settings = new SettingsViewModel();
        // As in the program, the client exists (the router page made it) before the URL is set.
        settings.GetApiClient();
        settings.WebApiUrl = server.Url;
        (settings.Domain, settings.UserName) = (server.Domain, server.Username);
        settings.UserPassword = server.Password;
    }

    public async Task DisposeAsync()
    {
        await server.DisposeAsync();
        AppPaths.DataDirectory = null;
        if (Directory.Exists(dataDirectory)) Directory.Delete(dataDirectory, true);
    }

    private static async Task WaitFor(Func<bool> condition, int seconds = 10)
    {
        for (var waited = 0; !condition() && waited < seconds * 20; waited++) await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>LoginWithUsername / LoginWithEmail as StartLogin calls them: the token, or null and the code.</summary>
    private static (string Token, ValidationCode Code) Login(LoginViewModel model, string method, string identifier, string password, string verificationCode)
    {
        object[] args = { model.Manager.Domain, identifier, password, verificationCode, null };
        var token = (string)typeof(LoginViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, args);
        return (token, (ValidationCode)args[4]);
    }

    [Fact]
    public async Task PasswordSignIn_GetsAToken_AndLoadsTheAccount()
    {
        var model = new LoginViewModel(settings);

        model.ConnectCommand.Execute(null);

        await WaitFor(() => settings.SignedIn && settings.EMail == server.Email);
        Assert.Equal("Connected", model.ConnectionStatus);
        Assert.Equal("Disconnect", model.ConnectionCommandText);
        Assert.Equal(server.Username, settings.UserName);
    }

    [Fact]
    public async Task ApiCalls_GoThroughTheProxySavedOnTheSettingsPage()
    {
        using var proxy = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        proxy.Start();
        settings.ProxyType = ProxyMode.HTTP;
        (settings.ProxyAddress, settings.ProxyPort) = ("127.0.0.1", ((System.Net.IPEndPoint)proxy.LocalEndpoint).Port);

        Task<ApiResponse<object>> call = Task.Run(() => settings.GetApiClient().Get<object>("api/userinfo"));
        using var client = await proxy.AcceptTcpClientAsync(new CancellationTokenSource(10000).Token);
        string requestLine = new StreamReader(client.GetStream()).ReadLine();
        await client.GetStream().WriteAsync(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 204 No Content\r\nContent-Length: 0\r\n\r\n"));

        Assert.Equal($"GET {server.Url}api/userinfo HTTP/1.1", requestLine);
        Assert.Equal(ResponseStatus.NoContent, (await call).Status);
    }

    [Fact]
    public void WrongPassword_IsRefused_AndGivesNoToken()
    {
        var model = new LoginViewModel(settings);

        var (token, code) = Login(model, "LoginWithUsername", server.Username, "wrong-password", null);

        Assert.Null(token);
        Assert.Equal(ValidationCode.InvalidCredentials, code);
        Assert.Null(new UserInfoClient(settings.GetApiClient()).GetUserAccountContext());
    }

    [Fact]
    public void VerificationCode_IsAskedFor_AndOnlyTheCodeSentIsTaken()
    {
        server.RequireVerificationCode = true;
        var model = new LoginViewModel(settings);

        Assert.Equal((null, ValidationCode.VerificationCodeRequired), Login(model, "LoginWithEmail", server.Email, server.Password, null));
        Assert.Equal((null, ValidationCode.InvalidVerificationCode), Login(model, "LoginWithEmail", server.Email, server.Password, "not-the-code"));
        var (token, code) = Login(model, "LoginWithEmail", server.Email, server.Password, server.LastVerificationCode);

        Assert.Equal(ValidationCode.None, code);
        Assert.True(TokenParser.GetExpirationTime(new JwtToken(token)) > DateTimeOffset.UtcNow);
    }

    /// <summary>The sign-out the timer then runs (TokenExpired) opens a WPF message box, so it runs on Windows only.</summary>
    [Fact]
    public void SignIn_ArmsTheExpiryTimer_AtTheTokensExpiry_AndSignOutStopsIt()
    {
        server.TokenLifetime = TimeSpan.FromMinutes(1);
        var (token, _) = Login(new LoginViewModel(settings), "LoginWithUsername", server.Username, server.Password, null);
        settings.SessionObserver = null;
        FieldInfo timerField = typeof(SettingsViewModel).GetField("_idleTimer", BindingFlags.Instance | BindingFlags.NonPublic);

        settings.SignIn(new JwtToken(token));
        var timer = (System.Timers.Timer)timerField.GetValue(settings);
        Assert.True(timer.Enabled);
        Assert.InRange(timer.Interval, 55000, 60000);

        settings.SignOut();
        Assert.Null(timerField.GetValue(settings));
        Assert.False(settings.SignedIn);
    }

    [Fact]
    public async Task ExternalSignIn_ThroughTheIdentityProvider_GetsTheServersToken()
    {
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        server.RedirectUri = $"http://127.0.0.1:{((System.Net.IPEndPoint)free.LocalEndpoint).Port}/signin/";
        free.Stop();
        settings.EMail = server.Email;
        var model = new LoginViewModel(settings);
        IdentityProviderInfo LookUp()
        {
            object validation = typeof(LoginViewModel).GetMethod("Validate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, null);
            return (IdentityProviderInfo)validation.GetType().GetMethod("GetIdentityProvider").Invoke(validation, null);
        }
        // A domain without an identity provider signs in with a password (no provider).
        Assert.Null(LookUp());
        server.UseIdentityProvider = true;
        IdentityProviderInfo provider = LookUp();
        Assert.NotNull(provider);

        // The user in the browser: the provider's sign-in form, posted with the account's password.
        Task browsing = null;
        var options = new ClientOptions
        {
            OpenBrowser = url => browsing = Task.Run(async () =>
            {
                var form = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(new Uri(url).Query).ToDictionary(q => q.Key, q => q.Value.ToString());
                (form["username"], form["password"]) = (server.Username, server.Password);
                using var browser = new HttpClient();
                (await browser.PostAsync(provider.AuthorizationEndpoint, new FormUrlEncodedContent(form))).EnsureSuccessStatusCode();
            }),
        };
        var session = new LoginSession(new LoginRequest(provider, server.Email), SessionPrompt.Interactive, null, options, null);
        OperationEventArgs outcome = null;
        session.AddCompletedHandler((_, e) => outcome = e);

        await session.RunAsync();
        await browsing;

        Assert.Equal(OperationEventArgs.Outcome.Succeeded, outcome.GetOutcome());
        (JwtToken Token, FailureReason Reason) Exchange(string detail)
        {
            object[] args = { detail, outcome.GetSource(), outcome.GetCorrelationId(), null, null };
            var result = (JwtToken)typeof(LoginViewModel).GetMethod("TryConnectToDevice", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, args);
            return (result, (FailureReason)args[3]);
        }
        Assert.Equal((null, FailureReason.InvalidCredentials), Exchange(outcome.GetDetail() + "x"));
        var (token, reason) = Exchange(outcome.GetDetail());
        Assert.Equal(FailureReason.None, reason);
        settings.SessionObserver = null;
        settings.SignIn(token);
        Assert.NotNull(new UserInfoClient(settings.GetApiClient()).GetUserAccountContext());
    }

    [Fact]
    public async Task UsbRegistration_ReturnsTheIdentification_ThatIsWrittenToTheUsbFile()
    {
        var model = new LoginViewModel(settings);
        model.ConnectCommand.Execute(null);
        await WaitFor(() => settings.SignedIn);

        DirectoryFolderResponse directory = new DirectoryClient(settings.GetApiClient()).GetDirectory();
        DirectoryFolderResponse site = directory.Folders.Single(f => f.Name == "Site A");
        var configuration = (RouterConfigurationViewModel)RuntimeHelpers.GetUninitializedObject(typeof(RouterConfigurationViewModel));
        void Set(string field, object value) => typeof(RouterConfigurationViewModel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(configuration, value);
        object Call(string method, params object[] args) => typeof(RouterConfigurationViewModel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(configuration, args);
        Set("apiClient", settings.GetApiClient());
        Set("applyRequest", new ApplyRequest("admin", "Current1"));
        configuration.RegistrationInitialName = "Router 1";
        configuration.RegistrationInitialFolder = new DirectoryFolder(site);
        configuration.RalberaRouterConfigFile = Path.Combine(dataDirectory, "RouterConfig.xml");

        object[] args = { null };
        Assert.True((bool)Call("RegisterUsbDevice", args));
        Call("WriteConfigurationFile");

        ManagementApiStandIn.ManagementApiStandIn.Device device = Assert.Single(server.Devices);
        Assert.Equal(site.Id, device.FolderID);
        XElement registration = XDocument.Load(configuration.RalberaRouterConfigFile).Root.Element("Registration");
        Assert.Equal(device.IdentificationBlob, (string)registration.Element("Identification"));
        Assert.Equal("Router 1", (string)registration.Element("Name"));
        Assert.Equal(server.AccessServerAddresses, new[] { (string)registration.Element("PrimaryAccessServer"), (string)registration.Element("SecondaryAccessServer") });
    }
}
