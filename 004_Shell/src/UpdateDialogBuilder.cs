/*
 * Maps the outcome of an UpdateChecker evaluation to an install action and shows update-choice
 * message boxes built from localized and branding text. Each instance wraps one
 * ComponentUpdateInfo, which is passed to the checker together with the builder itself. Its remote
 * running version also appears in the alternate dialog's changelog line.
 */
using Shell;
using System;
using BrandingResources;
using Tools;
using Tools.ProductUpdate;
using LocalizationResources;

/// <summary>
/// Decides the install action for an update and builds the dialogs that announce it.
/// </summary>
internal sealed class UpdateDialogBuilder : ViewModelBase, IDeviceCatalog
{
    /// <summary>
    /// Supplies both the checker input and the version shown by CreateAlternateDialog.
    /// </summary>
    private readonly ComponentUpdateInfo updateInfo;

    public UpdateDialogBuilder(ComponentUpdateInfo notificationIntent)
    {
        updateInfo = notificationIntent;
    }

    /// <summary>
    /// Failed maps to a mandatory install, Success to an optional one, Cancelled to no action and
    /// Postponed to skip. Any other outcome leaves the switch through the default break and reaches
    /// the exception.
    /// </summary>
    public InstallAction GetInstallAction()
    {
        UpdateChecker checker = new UpdateChecker();
        switch (checker.Evaluate(this, updateInfo))
        {
            default:
                break;
            case UpdateChecker.UpdateOutcome.Failed:
                return InstallAction.InstallMandatory;
            case UpdateChecker.UpdateOutcome.Success:
                return InstallAction.InstallOptional;
            case UpdateChecker.UpdateOutcome.Cancelled:
                return InstallAction.None;
            case UpdateChecker.UpdateOutcome.Postponed:
                return InstallAction.Skip;
        }

        throw new ArgumentOutOfRangeException(StringDecoder.GetString(1375963455));
    }

    public MessageBoxHelper.UpdateChoice CreateUpdateDialog()
    {
        return MessageBoxHelper.ShowUpdateChoice(string.Format(LocalizationResources_Global.UpdateAvailable, BrandingResources.AppResources.ProductName + StringDecoder.GetString(1375944868)), string.Format(LocalizationResources_Global.ToolsUpdate, BrandingResources.AppResources.ProductDisplayName + StringDecoder.GetString(1375944868)), MessageKind.Information, false);
    }

    /// <summary>
    /// Unlike CreateUpdateDialog, the message adds a new line of changelog text, formatted from the
    /// product changelog and the remote running version. The second text passed is the same as in
    /// CreateUpdateDialog.
    /// </summary>
    public MessageBoxHelper.UpdateChoice CreateAlternateDialog()
    {
        string str = string.Format(LocalizationResources_Global.OptionalUpdateAvailable, BrandingResources.AppResources.ProductName + StringDecoder.GetString(1375944868));
        string environmentNewLine = Environment.NewLine;
        string goToChangelog = LocalizationResources_Global.GoToChangelog;
        object right = BrandingResources.AppResources.ProductChangelog;
        return MessageBoxHelper.ShowUpdateChoice(str + environmentNewLine + string.Format(goToChangelog, right, this.updateInfo.GetVersion()), string.Format(LocalizationResources_Global.ToolsUpdate, BrandingResources.AppResources.ProductDisplayName + StringDecoder.GetString(1375944868)), MessageKind.Information, false);
    }
}
