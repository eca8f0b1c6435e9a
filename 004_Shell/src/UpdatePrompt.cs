/*
 * View model that decides how a component update is handled and shows the matching prompt.
 * ResolveUpdateAction passes itself and the update info to a new UpdateChecker and maps the
 * outcome to an install action. The two dialog methods build warning prompts that name the product
 * and the update's version, and the alternate one adds a changelog line.
 */
using Shell;
using System;

internal sealed class UpdatePrompt : ViewModelBase, IDeviceCatalog
{
    private readonly ComponentUpdateInfo updateInfo;

    public UpdatePrompt(ComponentUpdateInfo info)
    {
        updateInfo = info;
    }

    public InstallAction ResolveUpdateAction()
    {
        UpdateChecker checker = new UpdateChecker();
        InstallAction result;
        // Success maps to Update, Failed to ForceUpdate and Cancelled to None. Any other outcome
        // throws.
        switch (checker.Evaluate(this, updateInfo))
        {
            case UpdateChecker.UpdateOutcome.Success:
                result = InstallAction.Update;
                break;
            case UpdateChecker.UpdateOutcome.Failed:
                result = InstallAction.ForceUpdate;
                break;
            case UpdateChecker.UpdateOutcome.Cancelled:
                result = InstallAction.None;
                break;
            default:
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(1375963455));
        }
        return result;
    }

    public MessageBoxHelper.UpdateChoice CreateUpdateDialog()
    {
        // The product name gets a decoded suffix. The same concatenation is repeated inline for
        // the second message, so both texts name the product identically.
        string productName = BrandingResources.AppResources.ProductName + StringDecoder.GetString(1375944868);
        return MessageBoxHelper.ShowUpdatePrompt(
            string.Format(LocalizationResources.LocalizationResources_Global.ToolsMustBeUpdated, productName, updateInfo.GetVersion()),
            string.Format(LocalizationResources.LocalizationResources_Global.ToolsUpdateRequired, BrandingResources.AppResources.ProductName + StringDecoder.GetString(1375944868)),
            MessageKind.Warning, false);
    }

    public MessageBoxHelper.UpdateChoice CreateAlternateDialog()
    {
        string productName = BrandingResources.AppResources.ProductName + StringDecoder.GetString(1375944868);
        // The changelog line goes on a new line after the main message and uses the same update
        // version.
        return MessageBoxHelper.ShowUpdatePrompt(
            string.Format(LocalizationResources.LocalizationResources_Global.ToolsMustBeUpdated, productName, updateInfo.GetVersion()) + Environment.NewLine + string.Format(LocalizationResources.LocalizationResources_Global.GoToChangelog, BrandingResources.AppResources.ProductChangelog, updateInfo.GetVersion()),
            string.Format(LocalizationResources.LocalizationResources_Global.ToolsUpdateRequired, BrandingResources.AppResources.ProductName + StringDecoder.GetString(1375944868)),
            MessageKind.Warning, false);
    }
}
