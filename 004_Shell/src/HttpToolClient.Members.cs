using System;
using Newtonsoft.Json;

internal sealed partial class HttpToolClient
{
    /// <summary>POSTs the body as JSON to path?query under apiAddress, with clientId as authorization.</summary>
    public CachedValue<T> Send<T>(string path, string query, object body)
    {
        var api = new Uri(apiAddress);
        ConnectionSettings? proxy = sessionFactory.CreateSession();
        bool ok = HttpAuthenticatedPost((int)(proxy?.Type ?? ProxyType.None), proxy?.Address ?? string.Empty, proxy?.Port ?? 0, proxy?.GetUserName() ?? string.Empty, proxy?.GetToken() ?? string.Empty,
            api.Host, api.Port, GetTarget(api, path, query), clientId, JsonConvert.SerializeObject(body), api.Scheme, out int statusCode, out string content);
        return CreateResult<T>(ok, statusCode, content);
    }

    /// <summary>GETs path?query under apiAddress, with clientId as authorization.</summary>
    public CachedValue<T> Fetch<T>(string path, string query)
    {
        var api = new Uri(apiAddress);
        ConnectionSettings? proxy = sessionFactory.CreateSession();
        bool ok = HttpAuthenticatedGet((int)(proxy?.Type ?? ProxyType.None), proxy?.Address ?? string.Empty, proxy?.Port ?? 0, proxy?.GetUserName() ?? string.Empty, proxy?.GetToken() ?? string.Empty,
            api.Host, api.Port, GetTarget(api, path, query), clientId, api.Scheme, out int statusCode, out string content);
        return CreateResult<T>(ok, statusCode, content);
    }

    public CachedValue<T> Fetch<T>(string path) => Fetch<T>(path, string.Empty);

    /// <summary>A device's parameters from this API (RecordClient), with clientId as the token and the proxy setting.</summary>
    public DeviceInfo2? OpenSession(ISessionFactory2 records, Guid deviceId) => records.OpenSession(deviceId, clientId, apiAddress, sessionFactory.CreateSession());

    public CachedValue<T> Send<T>(string path, object body) => Send<T>(path, string.Empty, body);

    private static string GetTarget(Uri api, string path, string query)
    {
        string target = api.AbsolutePath.TrimEnd('/') + "/" + path.TrimStart('/');
        return string.IsNullOrEmpty(query) ? target : target + "?" + query.TrimStart('?');
    }
}
