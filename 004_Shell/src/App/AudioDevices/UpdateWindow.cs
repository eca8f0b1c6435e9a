/*
 * Shows a progress window that downloads an update package to a temporary file and closes itself
 * when the download ends. The constructor picks the temp path, deleting any leftover file there or
 * switching to a fresh unique temp name if deletion fails. StartUpdateAsync then runs the
 * download, pushing progress to the progress bar on the UI thread. A successful download is stored
 * and read back through GetPackage, while a failure is only logged and leaves the package null.
 * The cancel button signals the token that the download receives.
 */
namespace App.AudioDevices
{
  using System;
  using System.IO;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using Serilog;
  using BrandingResources;
  using LocalizationResources;

  internal sealed partial class UpdateWindow : Window
  {
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly string _downloadUrl;
    private readonly string _downloadPath;
    private UpdatePackage? _package;
    private string _tempFilePath = string.Empty;

    public UpdateWindow(string downloadUrl, string downloadPath)
    {
      this.InitializeComponent();
      this._downloadUrl = downloadUrl;
      this._downloadPath = downloadPath;
      this.Title = string.Format(LocalizationResources_Global.ToolsUpdate, BrandingResources.AppResources.ProductDisplayName + StringLookup.GetString(-949363235));
      this._cancellationTokenSource = new CancellationTokenSource();
      this.SetTempFilePath(Path.Combine(Path.GetTempPath(), StringLookup.GetString(-949413562)));

      if (File.Exists(this.GetTempFilePath()))
      {
        try
        {
          File.Delete(this.GetTempFilePath());
        }
        catch
        {
          // If the leftover file cannot be deleted, a new unique temp name plus a suffix is used,
          // so the download never targets the file that could not be removed.
          this.SetTempFilePath(Path.GetTempFileName() + StringLookup.GetString(-949362576));
        }
      }
    }

    public UpdatePackage? GetPackage()
    {
      return this._package;
    }

    private void SetPackage(UpdatePackage package)
    {
      this._package = package;
    }

    public string GetTempFilePath()
    {
      return this._tempFilePath;
    }

    private void SetTempFilePath(string tempFilePath)
    {
      this._tempFilePath = tempFilePath;
    }

    public Task StartUpdateAsync()
    {
      return this.RunUpdateAsync();
    }

    private async Task RunUpdateAsync()
    {
      using var downloader = new UpdateDownloader();
      var request = new DownloadRequest(this._downloadUrl, this.GetTempFilePath());

      try
      {
        try
        {
          UpdatePackage package = await downloader.Download(
            request,
            (progress) =>
            {
              // WPF controls may only be touched on their own thread, so the bar is set through
              // the Dispatcher.
              _ = this.Dispatcher.Invoke(() => this.progressBar.Value = progress.GetProgressPercentage());
            },
            this._cancellationTokenSource.Token);

          this.SetPackage(package);
        }
        catch (Exception exception)
        {
          // Exceptions, including any raised on cancellation, are logged and not rethrown, so a
          // caller sees failure only as GetPackage returning null.
          Log.Logger.Error(exception, string.Concat(StringLookup.GetString(-949413623), this._downloadUrl, StringLookup.GetString(-949413582), this._downloadPath));
        }
      }
      finally
      {
        // Closing in finally shuts the window after success, failure and cancellation alike.
        this.Dispatcher.Invoke(this.Close);
      }
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
      this._cancellationTokenSource.Cancel();
    }
  }
}
