/*
 * Hosts a WebView2 page for a remote audio call and serves that page's files from resources
 * embedded in the assembly. A launch event stores the device session. Only for a mobile runtime,
 * it then builds a WebView2 environment with proxy and culture settings, hooks request, permission
 * and input handlers, and navigates to the call page. Filtered requests are answered from manifest
 * resources, with a 404 when a resource is missing or its extension has no known content type.
 * After navigation completes, the call is restored on the current chat panel and its popout, and
 * again whenever a session change supplies a new panel.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Web.WebView2.Core;
using Serilog;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Tools.DeviceConnection.WebRtc;

namespace Shell
{
    internal sealed partial class WebViewHost : UserControl
    {
        private RemoteDeviceSession? deviceSession;
        private RemoteChatPanel? chatPanel;
        /// <summary>
        /// Set when navigation completes and never cleared, so every later session change restores
        /// the call right away.
        /// </summary>
        private bool webMessageReceived;
        private readonly ISessionFactory3 sessionFactory;

        public WebViewHost()
        {
            InitializeComponent();
            sessionFactory = new DefaultConnectionSettings();
            // Passes the control to the session's remote audio call once the core is ready;
            // OnLaunchedAsync stores the session before starting initialization, and the
            // null-conditional calls skip this when there is no session or call.
            webView.CoreWebView2InitializationCompleted += (_, _) =>
            {
                ((RemoteAudioCall?)deviceSession?.RemoteFeatures.GetRemoteAudioCall())?.SetWebViewController(webView);
            };
        }

        public void OnSessionChanged(object sender, ValueEventArgs e)
        {
            chatPanel = e.GetValue();
            if (webMessageReceived)
            {
                HandleWebMessageReceived();
            }
        }

        public async void OnLaunchedAsync(object sender, MessageEventArgs e)
        {
            deviceSession = e.GetPayload();
            // Other runtimes never initialize the control, so they get no page and no handlers.
            if (deviceSession.DeviceInfo.IsMobileRuntime)
            {
                await InitializeWebViewAsync();
            }
        }

        private async Task InitializeWebViewAsync()
        {
            // Any failure during setup is logged and swallowed, which leaves the control without a
            // page.
            try
            {
                ConnectionSettings? connectionSettings = sessionFactory.CreateSession();
                // The browser profile is kept under the user's local application data folder, in
                // the branded relative path.
                string userData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandingResources.AppResources.RelativeApplicationDataPath);
                CoreWebView2Environment webViewEnvironment = await CoreWebView2Environment.CreateAsync(null, userData, WebView2ProxyExtensions.CreateEnvironmentOptions(connectionSettings, CultureInfo.CurrentUICulture.Name));
                await webView.EnsureCoreWebView2Async(webViewEnvironment);
                WebView2ProxyExtensions.ApplyProxyAuthentication(webView, connectionSettings);
                // Only requests matching this filter reach the WebResourceRequested handler; the
                // page set as Source below has the same origin, so it and the files it references
                // are served from embedded resources.
                webView.CoreWebView2.AddWebResourceRequestedFilter("https://app.xamarin.com/*", CoreWebView2WebResourceContext.All);
                webView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                webView.CoreWebView2.PermissionRequested += CoreWebView2_PermissionRequested;
                webView.KeyDown += HandleKeyDown;
                webView.MouseDown += HandleMouseDown;
                webView.Source = new Uri("https://app.xamarin.com/remote_audio_call/index.html");
                connectionSettings = null;
            }
            catch (Exception ex)
            {
                Log.Logger.Error($"Failed to initialize WebView environment with exception {ex}");
            }
        }

        private void CoreWebView2_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // The response is built synchronously, so the deferral is completed right after it is
            // assigned.
            CoreWebView2Deferral deferral = e.GetDeferral();
            string text = new Uri(e.Request.Uri).AbsolutePath;
            e.Response = GetWebResourceResponse(text);
            deferral?.Complete();
        }

        private CoreWebView2WebResourceResponse GetWebResourceResponse(string path)
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // The resource name is the assembly name followed by the request path, with slashes
            // turned into dots; for example, an assembly named Shell and the path
            // /remote_audio_call/index.html give Shell.remote_audio_call.index.html.
            string resource = (currentAssembly.GetName().Name + path).Replace('/', '.');
            EmbeddedFileProvider embeddedFileProvider = new EmbeddedFileProvider(currentAssembly);

            // An unsupported extension throws from GetResourceContentType inside this try, so it
            // also ends as a 404.
            try
            {
                using (Stream? stream = currentAssembly.GetManifestResourceStream(resource))
                {
                    if (stream == null)
                    {
                        return webView.CoreWebView2.Environment.CreateWebResourceResponse(null, 404, "Not Found", string.Empty);
                    }

                    // The resource's bytes are served as they are, so images stay intact.
                    MemoryStream content = new MemoryStream();
                    // Copying into a memory stream keeps the content readable after the using
                    // block disposes the manifest stream, and the position is reset so reading
                    // starts at the first byte.
                    stream.CopyTo(content);
                    content.Position = 0;
                    return webView.CoreWebView2.Environment.CreateWebResourceResponse(content, 200, "OK", GetHeaderString(path));
                }
            }
            catch
            {
                return webView.CoreWebView2.Environment.CreateWebResourceResponse(null, 404, "Not Found", string.Empty);
            }
        }

        private string GetHeaderString(string path)
        {
            string resourceContentType = GetResourceContentType(path);
            // WebView2 takes headers as one string of name-value lines; for example, a .css path
            // gives "Content-Type: text/css" followed by a newline.
            return $"Content-Type: {resourceContentType}{Environment.NewLine}";
        }

        private static string GetResourceContentType(string path)
        {
            string extension = Path.GetExtension(path);
            // The extension is lowercased first, so .PNG matches too; any extension not listed
            // throws.
            return extension.ToLowerInvariant() switch
            {
                ".html" => "text/html",
                ".js" => "application/javascript",
                ".css" => "text/css",
                ".png" => "image/png",
                _ => throw new ArgumentOutOfRangeException(extension),
            };
        }

        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking every mouse press as handled stops handlers further along the route from
            // acting on it.
            e.Handled = true;
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void CoreWebView2_PermissionRequested(object? sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            // Only microphone requests are granted here; every other permission keeps its default
            // state.
            if (e.PermissionKind == CoreWebView2PermissionKind.Microphone)
            {
                e.State = CoreWebView2PermissionState.Allow;
            }
        }

        private void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            webMessageReceived = true;
            HandleWebMessageReceived();
        }

        private void HandleWebMessageReceived()
        {
            // Either panel may be absent, and the null-conditional calls then skip that restore.
            chatPanel?.ChatLog.RestoreCall();
            chatPanel?.Popout?.ContentPanel.RestoreCall();
        }
    }
}
