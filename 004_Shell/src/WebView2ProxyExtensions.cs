using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

/// <summary>Puts the saved proxy (DefaultConnectionSettings) and the UI language into a web view.</summary>
internal static class WebView2ProxyExtensions
{
    public static CoreWebView2EnvironmentOptions CreateEnvironmentOptions(ConnectionSettings? settings, string language)
    {
        var options = new CoreWebView2EnvironmentOptions { Language = language };
        if (settings != null && settings.Type is ProxyType.HTTP or ProxyType.SOCKS5)
        {
            string scheme = settings.Type == ProxyType.SOCKS5 ? "socks5://" : "http://";
            options.AdditionalBrowserArguments = $"--proxy-server={scheme}{settings.Address}:{settings.Port}";
        }

        return options;
    }

    /// <summary>Answers the proxy's credential request with the saved user name and password.</summary>
    public static void ApplyProxyAuthentication(WebView2 webView, ConnectionSettings? settings)
    {
        if (settings == null || string.IsNullOrEmpty(settings.GetUserName()))
            return;

        webView.CoreWebView2.BasicAuthenticationRequested += (_, e) =>
        {
            e.Response.UserName = settings.GetUserName();
            e.Response.Password = settings.GetToken();
        };
    }
}
