/*
 * Shows a VNC web client served on a local port inside an embedded WebView2 browser that is locked
 * to that host and port. Setup runs asynchronously on the dispatcher after the window is built.
 * After the window closes, the user is asked before CloseRequested is raised.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using LocalizationResources;
using Microsoft.Web.WebView2.Core;
using Serilog;

// ReSharper disable once CheckNamespace

namespace Shell;

internal sealed partial class WebViewWindow : Window
{
  private readonly int port;

  public WebViewWindow(int port)
  {
    InitializeComponent();
    this.port = port;
    InitializeWebView();
  }

  private void InitializeWebView()
  {
    // BeginInvoke queues the async setup so the constructor returns at once. Any error is only
    // logged and leaves the view empty.
    Dispatcher.BeginInvoke(async () =>
    {
      try
      {
        var vncUrl = new Uri($"http://{"vnc.example"}:{port}/index.html?autoconnect=1&reconnect=0&logging=error");
        var settings = new DefaultConnectionSettings().CreateSession();
        // The browser profile lives under the application's local data folder. Its environment
        // options come from the default connection settings and the current UI culture.
        var coreWebView2Environment = await CoreWebView2Environment.CreateAsync(null, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandingResources.AppResources.RelativeApplicationDataPath), WebView2ProxyExtensions.CreateEnvironmentOptions(settings, System.Globalization.CultureInfo.CurrentUICulture.Name));
        await webView.EnsureCoreWebView2Async(coreWebView2Environment).ConfigureAwait(true);

        // Maps the host to the local vnc folder and denies access to those files from other
        // origins.
        webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
            "vnc.example",
            "vnc",
            CoreWebView2HostResourceAccessKind.Deny);

        webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
        webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
        
        // Any navigation to another host or port is cancelled, so the page cannot leave the VNC
        // client.
        webView.CoreWebView2.NavigationStarting += (_, e) =>
          {
            var requestedUri = new Uri(e.Uri);
            if (requestedUri.Host != vncUrl.Host || requestedUri.Port != vncUrl.Port)
              e.Cancel = true;
          };

        webView.CoreWebView2.Navigate(vncUrl.ToString());
      }
      catch (Exception ex)
      {
        Log.Logger.Error($"Error initializing WebView2: {ex}");
      }
    });
  }

  public event EventHandler? CloseRequested;

  private void OnWindowClosed(object? sender, EventArgs e)
  {
    // Only a Yes answer notifies listeners.
    if (MessageBoxHelper.ShowYesNo(LocalizationResources_DeviceConnection.DoYouWantToCloseVnc, LocalizationResources_DeviceConnection.ConfirmClose, MessageKind.Question, true, string.Empty, string.Empty) != MessageBoxResult.Yes)
      return;

    CloseRequested?.Invoke(this, EventArgs.Empty);
  }
}
