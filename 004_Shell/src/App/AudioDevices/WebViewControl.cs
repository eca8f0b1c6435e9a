/*
 * Hosts a WebView2 page served from resources embedded in the assembly, and resumes the audio
 * streams of the current control session once that page has loaded. When a selected device reports
 * a mobile runtime, LoadEmbeddedPage builds a WebView2 environment, registers a request filter and
 * handlers, then navigates. Matching requests are answered from manifest resources, with a content
 * type chosen by file extension. A device change replaces the control session and resumes its
 * audio at once if navigation has already completed; otherwise OnNavigationCompleted resumes it
 * later. Mouse and key input on the web view is swallowed, and microphone permission requests are
 * granted.
 */
namespace App.AudioDevices
{
  using System;
  using System.Globalization;
  using System.IO;
  using System.Reflection;
  using System.Text;
  using System.Threading.Tasks;
  using System.Windows.Controls;
  using System.Windows.Input;
  using Microsoft.Extensions.FileProviders;
  using Microsoft.Web.WebView2.Core;
  using Serilog;
  using BrandingResources;

  internal sealed partial class WebViewControl : UserControl
  {
    private DeviceSession? _deviceSession;
    private ControlSession? _controlSession;
    /// <summary>
    /// Gates OnDeviceChanged so it only resumes audio after the page has finished loading.
    /// </summary>
    private bool _isNavigationCompleted;

    private readonly EnvironmentProvider _environmentProvider;

    public WebViewControl() : base()
    {
      this.InitializeComponent();
      this._environmentProvider = new DefaultEnvironmentProvider();

      this.webView.CoreWebView2InitializationCompleted += this.OnCoreWebView2InitializationCompleted;
    }

    private void OnCoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
    {
      // Hands the web view to the device session's remote audio call once WebView2 is ready; it
      // does nothing while no device has been selected.
      this._deviceSession?.RemoteAudioCall.SetWebViewController(this.webView);
    }

    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
      this._isNavigationCompleted = true;
      this.ResumeAudio();
    }

    public void OnDeviceChanged(object? sender, DeviceChangedArgs args)
    {
      this._controlSession = args.GetControlSession();
      if (this._isNavigationCompleted)
      {
        this.ResumeAudio();
      }
    }

#pragma warning disable AvoidAsyncVoid
    /// <summary>
    /// Event handlers return void, so this is async void, and LoadEmbeddedPage catches its own
    /// exceptions so none escape. Devices that are not mobile runtimes keep the session but load no
    /// page.
    /// </summary>
    public async void OnDeviceSelected(object? sender, DeviceLoadRequest request)
    {
      this._deviceSession = request.GetDeviceSession();

      if (this._deviceSession.DeviceInfo.IsMobileRuntime)
      {
        await this.LoadEmbeddedPage();
      }
    }
#pragma warning restore AvoidAsyncVoid

    private async Task LoadEmbeddedPage()
    {
      try
      {
        EnvironmentInfo environmentInfo = this._environmentProvider.GetEnvironmentInfo();
        string userDataFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), AppResources.RelativeApplicationDataPath);

        CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(
          StringLookup.GetString(-949364706),
          userDataFolder,
          WebViewHelpers.CreateEnvironmentOptions(environmentInfo, CultureInfo.CurrentUICulture.Name));

        // CoreWebView2 exists only after this completes, and the filter and handlers below depend
        // on it.
        await this.webView.EnsureCoreWebView2Async(environment);
        WebViewHelpers.ApplySettings(this.webView, environmentInfo);

        this.webView.CoreWebView2.AddWebResourceRequestedFilter(
            StringLookup.GetString(-949364690), CoreWebView2WebResourceContext.All);

        this.webView.CoreWebView2.WebResourceRequested += this.OnWebResourceRequested;
        this.webView.CoreWebView2.PermissionRequested += this.OnCoreWebView2PermissionRequested;
        this.webView.KeyDown += this.OnKeyDown;
        this.webView.MouseDown += this.OnMouseDown;

        // Source is set last so the handlers are attached before the first request for the page
        // goes out.
        this.webView.Source = new Uri(StringLookup.GetString(-949364669));
      }
      catch (Exception exception)
      {
        Log.Logger.Error($"{StringLookup.GetString(-949364648)}{exception}");
      }
    }

    private void OnWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
      // The deferral keeps the request open until Response is assigned; here the response is built
      // synchronously and the deferral is completed right away.
      CoreWebView2Deferral deferral = e.GetDeferral();
      // Drops the first 11 characters of the URI and uses the rest as the resource path, so an
      // 11-character prefix followed by css/app.css yields css/app.css.
      string requestPath = e.Request.Uri[11..];
      e.Response = this.GetEmbeddedFileResponse(requestPath);
      deferral.Complete();
    }

    private CoreWebView2WebResourceResponse GetEmbeddedFileResponse(string path)
    {
      Assembly assembly = Assembly.GetExecutingAssembly();
      // Manifest resource names separate folders with dots, so css/app.css becomes the prefix
      // followed by css.app.css.
      string? resourceName = $"{StringLookup.GetString(-949362797)}{path}".Replace('/', '.');
      var fileProvider = new EmbeddedFileProvider(assembly);
      try
      {
        using var fileStream = assembly.GetManifestResourceStream(resourceName);
        // A resource that is not embedded gets a 404 with no body.
        if (fileStream is null)
        {
          return this.webView.CoreWebView2.Environment.CreateWebResourceResponse(
            null,
            404,
            StringLookup.GetString(-949362753),
            string.Empty);
        }
        // The content is read as text and re-encoded as UTF-8, so every served resource is handled
        // as text.
        using var reader = new StreamReader(fileStream);
        var file = reader.ReadToEnd();
        var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(file));
        return this.webView.CoreWebView2.Environment.CreateWebResourceResponse(
          memoryStream,
          200,
          StringLookup.GetString(-949362737),
          this.GetResponseHeader(path));
      }
      catch
      {
        // Any failure, including the ArgumentOutOfRangeException that GetContentType throws for an
        // unsupported extension, also gets a 404.
        return this.webView.CoreWebView2.Environment.CreateWebResourceResponse(
          null,
          404,
          StringLookup.GetString(-949362753),
          string.Empty);
      }
    }

    private string GetResponseHeader(string extensionName)
    {
      string contentType = GetContentType(extensionName);
      return StringLookup.GetString(-949362730) + contentType + System.Environment.NewLine;
    }

    private static string GetContentType(string extensionName)
    {
      // The extension is compared case-insensitively; a path with no extension or an unmatched
      // extension throws.
      var extension = Path.GetExtension(extensionName);
      string lowerExtension = extension.ToLowerInvariant();
      if (lowerExtension == StringLookup.GetString(-949362710) || lowerExtension == StringLookup.GetString(-949362698))
      {
        return StringLookup.GetString(-949362935);
      }

      if (lowerExtension == StringLookup.GetString(-949362941))
      {
        return StringLookup.GetString(-949362919);
      }

      throw new ArgumentOutOfRangeException(extension);
    }

    private void OnMouseDown(object? sender, MouseButtonEventArgs e)
    {
      // Marking input as handled stops it from bubbling to WPF parent elements.
      e.Handled = true;
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
      e.Handled = true;
    }

    private void OnCoreWebView2PermissionRequested(object? sender, CoreWebView2PermissionRequestedEventArgs e)
    {
      // Only microphone requests are answered; other permission kinds keep their default state.
      if (e.PermissionKind == CoreWebView2PermissionKind.Microphone)
      {
        e.State = CoreWebView2PermissionState.Allow;
      }
    }

    private void ResumeAudio()
    {
      // Resumes the session's direct stream and, when a relay exists, the relay's stream as well;
      // both calls do nothing while no control session is set.
      this._controlSession?.Connection.Transport.AudioStream.Resume();
      this._controlSession?.Relay?.Connection.Transport.AudioStream.Resume();
    }
  }
}
