/*
 * Fetches a device's parameters from a web API, optionally through a configured proxy. OpenSession
 * builds the request URL, gets a handler from CreateHandler, and sends a synchronous GET with a
 * bearer token through a client that lives only for that call. The JSON body is deserialized into
 * DeviceInfo2. A non-success status, a null deserialization result or any exception is logged and
 * returned as null, so callers must check for null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Shell;

internal sealed class RecordClient : ISessionFactory2
{
    /// <summary>
    /// Case-insensitive matching lets JSON field names differ in casing from DeviceInfo2's
    /// properties; the null-ignore setting affects only serialization, which this class does not
    /// perform.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public DeviceInfo2? OpenSession(Guid deviceId, string accessToken, string webApiURL, ConnectionSettings? proxy)
    {
        try
        {
            // TrimEnd makes a base URL given with trailing slashes produce the same URL as one
            // without; the device id is then formatted into BaseAddress.
            var url = webApiURL.TrimEnd('/') + StringDecoder.GetString(1375951580) + string.Format(ISessionFactory2.BaseAddress, deviceId);
            
            // Handler and client are disposed when the method returns, so no pooled connection is
            // reused across calls.
            using var handler = CreateHandler(proxy);
            using var httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            
            // Blocks on the async call because the interface method is synchronous.
            var response = httpClient.GetAsync(url).GetAwaiter().GetResult();
            
            if (!response.IsSuccessStatusCode)
            {
                Log.Logger.Error("API InstaLink_params_get вернул: {StatusCode} для устройства {DeviceId}",
                    response.StatusCode, deviceId);
                return null;
            }

            var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            var deviceParams = JsonSerializer.Deserialize<DeviceInfo2>(content, _jsonOptions);
            
            if (deviceParams == null)
            {
                Log.Logger.Error("Не удалось десериализовать параметры устройства {DeviceId}", deviceId);
                return null;
            }

            Log.Logger.Information("Запрашиваем параметры устройства {deviceId}", deviceId);
            return deviceParams;
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "Ошибка при получении параметров устройства");
            return null;
        }
    }

    private static SocketsHttpHandler CreateHandler(ConnectionSettings? proxy)
    {
        var handler = new SocketsHttpHandler
        {
            PooledConnectionIdleTimeout = TimeSpan.FromMinutes(2)
        };

        // With no proxy settings, the handler keeps its default proxy behaviour, the same as the
        // Auto case.
        if (proxy == null)
            return handler;

        switch (proxy.Type)
        {
            case ProxyType.None:
                handler.UseProxy = false;
                break;

            case ProxyType.HTTP:
                var httpProxy = new WebProxy(proxy.Address, proxy.Port);
                // Credentials are attached only when a user name is present; the SOCKS5 branch
                // does the same.
                if (!string.IsNullOrEmpty(proxy.GetUserName()))
                {
                    httpProxy.Credentials = new NetworkCredential(proxy.GetUserName(), proxy.GetToken());
                }
                handler.Proxy = httpProxy;
                handler.UseProxy = true;
                break;

            case ProxyType.SOCKS5:
                var socksProxy = new WebProxy($"socks5://{proxy.Address}:{proxy.Port}");
                if (!string.IsNullOrEmpty(proxy.GetUserName()))
                {
                    socksProxy.Credentials = new NetworkCredential(proxy.GetUserName(), proxy.GetToken());
                }
                handler.Proxy = socksProxy;
                handler.UseProxy = true;
                break;

            case ProxyType.Auto:
                // Использовать системные настройки прокси
                break;
        }

        return handler;
    }
}
