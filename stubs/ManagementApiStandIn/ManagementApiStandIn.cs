// Stand-in for the management web API and the identity provider that the router configurator
// (003_LegacyRouterConfigurator) signs in to and registers routers with. It listens on 127.0.0.1
// only and works from its own state: one test account (password sign-in, with a verification code
// when RequireVerificationCode is set), an OIDC identity provider for that account's domain when
// UseIdentityProvider is set (authorization code with PKCE, refresh tokens), the account's user
// info, a folder directory, and router registrations (LAN and USB). Its tokens are JWTs signed
// with a key of its own; expired or foreign tokens are refused.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

namespace ManagementApiStandIn;

public sealed class ManagementApiStandIn : IAsyncDisposable
{
    // The configurator builds the identity-provider lookup path from its hidden strings, whose
    // stand-in gives "s" + key: prefix + domain + DomainEnd + (ByUser + user name | ByEmail + e-mail).
    private const string LookupPrefix = "s452200285", DomainEnd = "s452198599", ByUser = "s452200312", ByEmail = "s452200303";
    private const string ClientId = "router-configurator";

    private readonly WebApplication app;
    private readonly SymmetricSecurityKey key = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
    private readonly ConcurrentDictionary<string, (string Challenge, string RedirectUri, string Nonce)> codes = new();
    private readonly ConcurrentDictionary<string, bool> refreshTokens = new();
    private readonly List<Folder> folders = new();
    private readonly List<Device> devices = new();

    public string Url { get; private set; }
    public Guid AccountId { get; } = Guid.NewGuid();
    public Guid DomainId { get; } = Guid.NewGuid();
    public string Domain { get; set; } = "example";
    public string Username { get; set; } = "tester";
    public string Email { get; set; } = "tester@example.test";
    public string Password { get; set; } = "Passw0rd!";
    public bool RequireVerificationCode { get; set; }
    /// <summary>The last verification code "sent" to the account (what the user would read in a mail).</summary>
    public string LastVerificationCode { get; private set; }
    public bool UseIdentityProvider { get; set; }
    /// <summary>Where the identity provider sends the user back (the configurator's loopback listener).</summary>
    public string RedirectUri { get; set; } = "http://127.0.0.1:7890/signin/";
    public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);
    public List<string> AccessServerAddresses { get; } = new() { "127.0.0.1:5938", "127.0.0.1:5939" };
    public IReadOnlyList<Device> Devices { get { lock (devices) return devices.ToList(); } }

    public sealed record Folder(Guid Id, string Name, Guid? ParentFolderID, bool Writable);

    public sealed record Device(Guid Id, Guid FolderID, string DeviceName, string HWID, string MACAddress, int SystemFamily, string IdentificationBlob);

    private ManagementApiStandIn(WebApplication app)
    {
        this.app = app;
        Guid root = Guid.NewGuid(), routers = Guid.NewGuid();
        folders.Add(new Folder(root, "root", null, true));
        folders.Add(new Folder(routers, "Routers", root, true));
        folders.Add(new Folder(Guid.NewGuid(), "Site A", routers, true));
        folders.Add(new Folder(Guid.NewGuid(), "Archive", root, false));
    }

    public Guid RootFolderId => folders[0].Id;

    public IReadOnlyList<Folder> Folders => folders;

    public static async Task<ManagementApiStandIn> StartAsync(int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        var server = new ManagementApiStandIn(builder.Build());
        server.Map();
        await server.app.StartAsync();
        string address = server.app.Urls.First();
        server.Url = address.TrimEnd('/') + "/";
        return server;
    }

    /// <summary>Completes when the host is told to stop (Ctrl+C, SIGTERM).</summary>
    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync() => await app.DisposeAsync();

    private void Map()
    {
        app.MapPost("/api/login", (JsonElement body) =>
        {
            if (Text(body, "Domain") != Domain || Text(body, "Password") != Password
                || (Text(body, "Username") != Username && Text(body, "Email") != Email))
                return Results.Unauthorized();
            if (RequireVerificationCode)
            {
                string code = Text(body, "VerificationCode");
                if (string.IsNullOrEmpty(code))
                {
                    LastVerificationCode = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                    return Results.Json(new { Status = "VerificationCodeRequired" });
                }
                if (code != LastVerificationCode) return Results.Json(new { Status = "InvalidVerificationCode" });
                LastVerificationCode = null;
            }
            return Results.Json(new { Token = Issue(Url, "management"), Status = "None" });
        });

        app.MapGet("/{lookup}", (string lookup) =>
        {
            int end = lookup.IndexOf(DomainEnd, StringComparison.Ordinal);
            if (!lookup.StartsWith(LookupPrefix, StringComparison.Ordinal) || end < 0) return Results.NotFound();
            string domain = lookup.Substring(LookupPrefix.Length, end - LookupPrefix.Length), who = lookup.Substring(end + DomainEnd.Length);
            bool known = domain == Domain && (who == ByUser + Username || who == ByEmail + Email);
            if (!UseIdentityProvider || !known) return Results.NoContent();
            return Results.Json(new
            {
                ClientID = ClientId, Audience = Url, AuthorizationEndpoint = Url + "oauth/authorize", TokenEndpoint = Url + "oauth/token",
                RedirectURI = RedirectUri, CodeChallengeMethod = "S256", Scope = "openid profile offline_access", DomainID = DomainId,
            });
        });

        // The identity provider's sign-in page, and the form it posts.
        app.MapGet("/oauth/authorize", (HttpRequest request) =>
        {
            string hidden = string.Concat(request.Query.Select(q => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(q.Key)}\" value=\"{WebUtility.HtmlEncode(q.Value)}\"/>"));
            return Results.Content($"<html><body><form method=\"post\" action=\"/oauth/authorize\">{hidden}<input name=\"username\"/><input name=\"password\" type=\"password\"/><button>Sign in</button></form></body></html>", "text/html");
        });
        app.MapPost("/oauth/authorize", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            if (form["client_id"] != ClientId || form["redirect_uri"] != RedirectUri || form["response_type"] != "code" || form["code_challenge_method"] != "S256")
                return Results.BadRequest();
            if ((form["username"] != Username && form["username"] != Email) || form["password"] != Password)
                return Results.Content("<html><body>Wrong user name or password.</body></html>", "text/html", statusCode: 401);
            string code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(24));
            codes[code] = (form["code_challenge"], RedirectUri, form["nonce"]);
            return Results.Redirect($"{RedirectUri}?code={code}&state={Uri.EscapeDataString(form["state"].ToString())}");
        });
        app.MapPost("/oauth/token", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            string nonce = null;
            if (form["grant_type"] == "authorization_code")
            {
                string verifier = form["code_verifier"];
                if (!codes.TryRemove(form["code"].ToString(), out var grant) || grant.RedirectUri != form["redirect_uri"] || verifier == null
                    || Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) != grant.Challenge)
                    return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                nonce = grant.Nonce;
            }
            else if (form["grant_type"] != "refresh_token" || !refreshTokens.TryRemove(form["refresh_token"].ToString(), out _))
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            string refresh = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(24));
            refreshTokens[refresh] = true;
            var idClaims = new List<Claim>();
            if (nonce != null) idClaims.Add(new Claim("nonce", nonce));
            return Results.Json(new Dictionary<string, object>
            {
                ["access_token"] = Issue(Issuer, ClientId), ["id_token"] = Issue(Issuer, ClientId, idClaims.ToArray()), ["token_type"] = "Bearer",
                ["expires_in"] = (int)TokenLifetime.TotalSeconds, ["refresh_token"] = refresh,
            });
        });

        // The identity provider's access token exchanged for the management server's token.
        app.MapPost("/api/login/external", (JsonElement body) =>
        {
            if (!UseIdentityProvider || Validate(Text(body, "Token"), Issuer, ClientId) == null || Text(body, "Source") != ClientId)
                return Results.Unauthorized();
            if (Text(body, "DomainId") != DomainId.ToString()) return Results.StatusCode(403);
            return Results.Json(new { Token = Issue(Url, "management"), Status = "None" });
        });

        app.MapGet("/api/users/me", (HttpRequest request) => Authorized(request) ? Results.Json(new
        {
            Id = AccountId, Domain, Username, Email, Firstname = "Test", Lastname = "User", Fullname = "Test User",
        }) : Results.Unauthorized());

        app.MapGet("/api/directory", (HttpRequest request) => Authorized(request) ? Results.Json(new
        {
            folders[0].Id, Name = Domain, ParentFolderID = (Guid?)null, AllowedOperations = Operations(folders[0]),
            Folders = folders.Skip(1).Select(f => new { f.Id, f.Name, f.ParentFolderID, AllowedOperations = Operations(f), Folders = Array.Empty<object>() }),
        }) : Results.Unauthorized());

        app.MapPost("/api/devices/lan", (HttpRequest request, JsonElement body) => Register(request, body, true));
        app.MapPost("/api/devices/usb", (HttpRequest request, JsonElement body) => Register(request, body, false));
    }

    private string Issuer => Url.TrimEnd('/');

    private static string[] Operations(Folder folder) => folder.Writable ? new[] { "Read", "AddDirectory" } : new[] { "Read" };

    private IResult Register(HttpRequest request, JsonElement body, bool lan)
    {
        if (!Authorized(request)) return Results.Unauthorized();
        Folder folder = folders.FirstOrDefault(f => f.Id.ToString() == Text(body, "FolderID"));
        if (folder == null || !folder.Writable) return Results.StatusCode(403);
        if (lan && (string.IsNullOrEmpty(Text(body, "HWID")) || string.IsNullOrEmpty(Text(body, "DeviceName")))) return Results.BadRequest();
        var id = Guid.NewGuid();
        // The identification: the device id and the stand-in's signature over it.
        byte[] idBytes = id.ToByteArray();
        string blob = Convert.ToBase64String(idBytes.Concat(HMACSHA256.HashData(key.Key, idBytes)).ToArray());
        var device = new Device(id, folder.Id, Text(body, "DeviceName"), Text(body, "HWID"), Text(body, "MACAddress"),
            body.TryGetProperty("SystemFamily", out JsonElement family) ? family.GetInt32() : 0, blob);
        lock (devices) devices.Add(device);
        return Results.Json(new { Id = id, IdentificationBlob = blob, AccessServerAddresses });
    }

    private bool Authorized(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.Ordinal) && Validate(header.Substring(7), Url, "management") != null;
    }

    private string Issue(string issuer, string audience, params Claim[] claims)
    {
        DateTime now = DateTime.UtcNow;
        var subject = new ClaimsIdentity(claims.Concat(new[] { new Claim("sub", AccountId.ToString()), new Claim("domain", Domain) }));
        return new JwtSecurityTokenHandler().CreateEncodedJwt(issuer, audience, subject, now, now + TokenLifetime, now,
            new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
    }

    private ClaimsPrincipal Validate(string token, string issuer, string audience)
    {
        try
        {
            return new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
            {
                ValidIssuer = issuer, ValidAudience = audience, IssuerSigningKey = key, ClockSkew = TimeSpan.Zero,
            }, out _);
        }
        catch (Exception e) when (e is SecurityTokenException || e is ArgumentException)
        {
            return null;
        }
    }

    private static string Text(JsonElement body, string name)
    {
        foreach (JsonProperty property in body.EnumerateObject())
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                return property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.ValueKind == JsonValueKind.Null ? null : property.Value.GetRawText();
        return null;
    }
}
