/*
 * Applies a component update after asking the user how to proceed. Evaluate picks the dialog: when
 * the update URL lacks a particular suffix or the process is not elevated, a plain dialog whose
 * accept choice opens the URL through the shell; otherwise an alternate dialog whose accept choice
 * downloads the file in an UpdateDownloadWindow, runs it with a shell verb and waits for it to
 * exit. In both dialogs Cancel maps to Cancelled and Continue to Postponed. Failures are logged
 * with Serilog and reported as UpdateOutcome.Failed.
 */
using System;
using System.Diagnostics;
using System.Windows;
using ZENSATIA.Common;
using Shell;

internal sealed partial class UpdateChecker
{
    public UpdateOutcome Evaluate(IDeviceCatalog prompt, ComponentUpdateInfo arguments)
    {
        MessageBoxHelper.UpdateChoice updateChoice;
        UpdateOutcome result;
        try
        {
            // The download path needs both the suffix and elevation; because || short-circuits,
            // elevation is checked only when the suffix matches.
            if (!HasInstallerSuffix(arguments.GetComponent().URL) || !CanHaveValidInstallers())
            {
                updateChoice = prompt.CreateUpdateDialog();
                if (updateChoice == MessageBoxHelper.UpdateChoice.Cancel)
                {
                    result = UpdateOutcome.Cancelled;
                }
                else if (updateChoice == MessageBoxHelper.UpdateChoice.Continue)
                {
                    result = UpdateOutcome.Postponed;
                }
                else
                {
                    // Any choice other than Cancel or Continue counts as accepting the update.
                    result = PerformSilentInstall(arguments.GetComponent().URL);
                }
                return result;
            }
            updateChoice = prompt.CreateAlternateDialog();
            switch (updateChoice)
            {
                case MessageBoxHelper.UpdateChoice.Cancel:
                    result = UpdateOutcome.Cancelled;
                    break;
                case MessageBoxHelper.UpdateChoice.Continue:
                    result = UpdateOutcome.Postponed;
                    break;
                default:
                    result = PerformInstallationDownload(arguments.GetComponent().URL, arguments.GetVersion());
                    break;
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the dialogs, GetComponent or the install steps end here and become
            // Failed.
            Serilog.Log.Logger.Error(ex, StringDecoder.GetString(1375963607));
            result = UpdateOutcome.Failed;
        }
        return result;
    }

    private bool HasInstallerSuffix(string url)
    {
        // Surrounding whitespace is trimmed first; EndsWith without a StringComparison compares by
        // the current culture.
        return url.Trim().EndsWith(StringDecoder.GetString(1375939870));
    }

    private bool IsValidApplicationUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            Serilog.Log.Logger.Error(StringDecoder.GetString(1375963645));
            return false;
        }
        // Only absolute http or https URLs pass; a file path or an ftp address is logged and
        // rejected.
        if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            return true;
        }
        Serilog.Log.Logger.Error(StringDecoder.GetString(1375963555) + url + StringDecoder.GetString(1375963202));
        return false;
    }

    private bool CanHaveValidInstallers()
    {
        bool elevated;
        try
        {
            elevated = PlatformHelper.IsAdministrator();
            if (!elevated)
            {
                Serilog.Log.Logger.Information(StringDecoder.GetString(1375963263));
            }
        }
        catch (Exception ex)
        {
            // An error while checking elevation is treated as not elevated, which leads to the
            // plain dialog.
            Serilog.Log.Logger.Error(ex, StringDecoder.GetString(1375963342));
            elevated = false;
        }
        return elevated;
    }

    private UpdateOutcome PerformSilentInstall(string url)
    {
        try
        {
            if (!IsValidApplicationUrl(url))
            {
                return UpdateOutcome.Failed;
            }
            // With UseShellExecute the shell opens the URL with the default handler for its
            // scheme, so Success means the shell accepted it, not that an install finished.
            Process process = new Process
            {
                StartInfo = { FileName = url, UseShellExecute = true }
            };
            process.Start();
            return UpdateOutcome.Success;
        }
        catch (Exception ex)
        {
            Serilog.Log.Logger.Error(ex, StringDecoder.GetString(1375963370) + url);
            return UpdateOutcome.Failed;
        }
    }

    private UpdateOutcome PerformInstallationDownload(string url, ZENSATIAVersion currentVersion)
    {
        if (!IsValidApplicationUrl(url))
        {
            return UpdateOutcome.Failed;
        }
        // StartDownload runs before ShowDialog, which blocks until the window closes; the result
        // is read only after that.
        UpdateDownloadWindow downloadWindow = new UpdateDownloadWindow(url, currentVersion.ToString());
        downloadWindow.StartDownload();
        downloadWindow.ShowDialog();
        if (downloadWindow.GetDownloadResult() == DownloadResult.Cancelled)
        {
            return UpdateOutcome.Cancelled;
        }
        if (downloadWindow.GetDownloadResult() == DownloadResult.Failed)
        {
            // After a failed download the user may fall back to opening the URL through
            // PerformSilentInstall; any answer but Yes gives Cancelled.
            MessageBoxResult messageBoxResult = MessageBoxHelper.ShowYesNo(LocalizationResources.LocalizationResources_Global.ProblemPreventedUpdateDownload, string.Format(LocalizationResources.LocalizationResources_Global.ToolsUpdate, BrandingResources.AppResources.ProductDisplayName + StringDecoder.GetString(1375944868)), MessageKind.Question, false, string.Empty, string.Empty);
            if (messageBoxResult != MessageBoxResult.Yes)
            {
                return UpdateOutcome.Cancelled;
            }
            return PerformSilentInstall(url);
        }
        // Created outside the try so that ExitCode can be read after it.
        Process process = new Process();
        try
        {
            process.StartInfo.FileName = downloadWindow.GetDownloadPath();
            // The decoded verb takes effect only through the shell, which is why UseShellExecute
            // is true.
            process.StartInfo.Verb = StringDecoder.GetString(1375956533);
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = true;
            process.Start();
            // Blocks the calling thread until the installer exits so its exit code can be checked.
            process.WaitForExit();
        }
        catch (Exception ex)
        {
            Serilog.Log.Logger.Error(ex, StringDecoder.GetString(1375963266) + downloadWindow.GetDownloadPath() + StringDecoder.GetString(1375947743));
            MessageBoxHelper.ShowMessageWithButtons(string.Format(LocalizationResources.LocalizationResources_Global.ProblemPreventedExecutionOfUpdate, downloadWindow.GetDownloadPath()), string.Format(LocalizationResources.LocalizationResources_Global.ToolsUpdate, BrandingResources.AppResources.ProductDisplayName + StringDecoder.GetString(1375944868)), MessageKind.Error, false, string.Empty);
        }
        // Exit code 0 gives Success; any other code gives Failed.
        if (process.ExitCode != 0)
        {
            return UpdateOutcome.Failed;
        }
        return UpdateOutcome.Success;
    }
}
