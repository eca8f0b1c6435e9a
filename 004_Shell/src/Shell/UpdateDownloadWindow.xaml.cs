/*
 * Downloads a tools archive to a temporary file in a window that shows progress and lets the user
 * cancel. The caller awaits StartDownload, which closes the window however the download ends. The
 * caller then reads GetDownloadResult and GetDownloadPath.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LocalizationResources;
using Serilog;

// ReSharper disable once CheckNamespace

namespace Shell;

[SuppressMessage("ReSharper", "LocalizableElement")]
[SuppressMessage("ReSharper", "InvertIf")]
internal sealed partial class UpdateDownloadWindow : Window
{
  private readonly CancellationTokenSource cancellation;
  private readonly string downloadUrl;
  private readonly string version;
  private DownloadResult downloadResult;
  private string downloadPath;

  public UpdateDownloadWindow(string serverUrl, string serverVersion)
  {
    InitializeComponent();
    downloadUrl = serverUrl;
    version = serverVersion;
    Title = string.Format(LocalizationResources_Global.ToolsUpdate, $"{BrandingResources.AppResources.ProductDisplayName} ()");
    
    cancellation = new CancellationTokenSource();
    SetDownloadPath(Path.Combine(Path.GetTempPath(), "DownloadTools.zip"));
    // A leftover archive is deleted. If deletion fails, GetTempFileName creates a new empty file,
    // and the added suffix gives a distinct path.
    if (File.Exists(GetDownloadPath()))
    {
      try
      {
        File.Delete(GetDownloadPath());
      }
      catch
      {
        SetDownloadPath(Path.GetTempFileName() + ".zip");
      }
    }
  }

  public DownloadResult GetDownloadResult() => downloadResult;

  private void SetDownloadResult(DownloadResult result) => downloadResult = result;

  public string GetDownloadPath() => downloadPath;

  private void SetDownloadPath(string path) => downloadPath = path;

  public Task StartDownload() => RunDownloadAsync();

  private async Task RunDownloadAsync()
  {
    using (var httpClient = new FileDownloader())
    {
      try
      {
        // ConfigureAwait(true) resumes on the window's context. If the download fails, the result
        // keeps its default value.
        SetDownloadResult(await httpClient.DownloadAsync(new ValuePair(downloadUrl, GetDownloadPath()), OnProgress, cancellation.Token).ConfigureAwait(true));
      }
      catch(Exception ex)
      {
        Log.Logger.Error(ex, "Download DeviceTools from " + downloadUrl + " Failed. Server Version: " + version);
      }
      finally
      {
        // This runs on success, failure or cancellation, so the window closes in every case.
        Dispatcher.Invoke(Close);
      }
    }
  }

  private void OnProgress(IntValueObject progress)
  {
    // Invoke is synchronous, so the reporting thread waits until the bar shows the new value.
    Dispatcher.Invoke(() =>
      {
        progressBar.Value = progress.GetValue();
        return progressBar.Value;
      }
    );
  }

  private void OnCancelClick(object sender, RoutedEventArgs e)
  {
    cancellation.Cancel();
  }
}
