/*
 * Wraps the App.Dialogs.MessageDialog window in static helpers. Each helper builds one dialog,
 * sets its button labels, shows it through ShowDialog and turns its answer into a MessageBoxResult
 * or UpdateChoice. Public entry points swap in localized defaults for blank labels, then hand off
 * to three private builders that pick the button layout and return a DialogChoice. Every helper
 * sets labels before ShowDialog and reads the answer only after that call returns.
 */
using System.Windows;
using LocalizationResources;

public static partial class MessageDialog
{
    /// <summary>
    /// These simple overloads read the answer with GetResult, which already returns a
    /// MessageBoxResult, while the private builders below use GetOutcome and map a DialogChoice.
    /// </summary>
    public static MessageBoxResult ShowMessage(string caption, bool wrapText)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, wrapText);
        dialog.ShowDialog();
        return dialog.GetResult();
    }

    public static MessageBoxResult ShowMessage(string caption, string message, bool wrapText)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, message, wrapText);
        dialog.ShowDialog();
        return dialog.GetResult();
    }

    /// <summary>
    /// The object initializer sets Owner before ShowDialog runs, so the owner window is in place
    /// when the dialog is displayed.
    /// </summary>
    public static MessageBoxResult ShowOwnedMessage(Window owner, string caption, bool wrapText)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, wrapText)
        {
            Owner = owner
        };
        dialog.ShowDialog();
        return dialog.GetResult();
    }

    public static MessageBoxResult ShowOwnedMessage(Window owner, string caption, string message, bool wrapText)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, message, wrapText)
        {
            Owner = owner
        };
        dialog.ShowDialog();
        return dialog.GetResult();
    }

    public static MessageBoxResult ShowMessage(string caption, string message, ButtonLayout dialogType, bool wrapText)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, message, dialogType, wrapText);
        dialog.ShowDialog();
        return dialog.GetResult();
    }

    public static MessageBoxResult ShowMessage(string caption, string message, ButtonLayout dialogType, MessageBoxImage messageImage, bool wrapText)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, message, dialogType, messageImage, wrapText);
        dialog.ShowDialog();
        return dialog.GetResult();
    }

    /// <summary>
    /// A null, empty or whitespace-only label falls back to the OK_Upper resource. For example, "
    /// " shows OK_Upper while "Accept" is shown as given.
    /// </summary>
    public static MessageBoxResult ShowWithOkLabel(string caption, string message, bool wrapText, string localizedLabelOK = null)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, message, ButtonLayout.OK, wrapText);
        dialog.primaryButton.Content = string.IsNullOrWhiteSpace(localizedLabelOK) ? LocalizationResources_Global.OK_Upper : localizedLabelOK;
        dialog.ShowDialog();
        return dialog.GetResult();
    }

    /// <summary>
    /// Only the primary button counts as OK, and any other DialogChoice maps to Cancel.
    /// </summary>
    public static MessageBoxResult ShowChoice(string caption, string message, DialogIcon messageType, bool wrapText, string localizedLabelOK = null)
    {
        if (string.IsNullOrWhiteSpace(localizedLabelOK))
        {
            localizedLabelOK = LocalizationResources_Global.OK_Upper;
        }
        DialogChoice choice = ShowOkDialog(caption, message, localizedLabelOK, wrapText, messageType);
        if (choice == DialogChoice.Primary)
        {
            return MessageBoxResult.OK;
        }
        return MessageBoxResult.Cancel;
    }

    /// <summary>
    /// Fills defaults and forwards with DialogIcon.None. ShowOkCancelWithOptions repeats the same
    /// blank checks, so the result matches calling it directly with no icon.
    /// </summary>
    public static MessageBoxResult ShowOkCancel(string caption, string message, bool wrapText, string localizedLabelOK = null, string localizedLabelCancel = null)
    {
        if (string.IsNullOrWhiteSpace(localizedLabelOK))
        {
            localizedLabelOK = LocalizationResources_Global.OK_Upper;
        }
        if (string.IsNullOrWhiteSpace(localizedLabelCancel))
        {
            localizedLabelCancel = LocalizationResources_Global.Cancel;
        }
        return ShowOkCancelWithOptions(caption, message, DialogIcon.None, wrapText, localizedLabelOK, localizedLabelCancel);
    }

    public static MessageBoxResult ShowOkCancelWithOptions(string caption, string message, DialogIcon messageType, bool wrapText, string localizedLabelOK = null, string localizedLabelCancel = null)
    {
        if (string.IsNullOrWhiteSpace(localizedLabelOK))
        {
            localizedLabelOK = LocalizationResources_Global.OK_Upper;
        }
        if (string.IsNullOrWhiteSpace(localizedLabelCancel))
        {
            localizedLabelCancel = LocalizationResources_Global.Cancel;
        }
        // Secondary and every other DialogChoice both yield Cancel, so callers cannot tell the
        // second button apart from any other outcome.
        return ShowTwoButtonDialog(caption, message, localizedLabelOK, localizedLabelCancel, wrapText, messageType) switch
        {
            DialogChoice.Primary => MessageBoxResult.OK, 
            _ => MessageBoxResult.Cancel, 
        };
    }

    /// <summary>
    /// Here the second button maps to No, unlike in ShowOkCancelWithOptions. Any DialogChoice
    /// beyond Primary and Secondary still returns Cancel.
    /// </summary>
    public static MessageBoxResult ShowYesNo(string caption, string message, DialogIcon messageType, bool wrapText, string localizedLabelYes = null, string localizedLabelNo = null)
    {
        if (string.IsNullOrWhiteSpace(localizedLabelYes))
        {
            localizedLabelYes = LocalizationResources_Global.Yes;
        }
        if (string.IsNullOrWhiteSpace(localizedLabelNo))
        {
            localizedLabelNo = LocalizationResources_Global.No;
        }
        return ShowTwoButtonDialog(caption, message, localizedLabelYes, localizedLabelNo, wrapText, messageType) switch
        {
            DialogChoice.Primary => MessageBoxResult.Yes, 
            DialogChoice.Secondary => MessageBoxResult.No, 
            _ => MessageBoxResult.Cancel, 
        };
    }

    /// <summary>
    /// Always uses the Yes, No and Cancel resources with no icon. ShowYesNoCancelWithOptions
    /// differs only in letting the caller pick the icon.
    /// </summary>
    public static MessageBoxResult ShowYesNoCancel(string caption, string message, bool wrapText)
    {
        return ShowThreeButtonDialog(caption, message, LocalizationResources_Global.Yes, LocalizationResources_Global.No, LocalizationResources_Global.Cancel, wrapText, DialogIcon.None) switch
        {
            DialogChoice.Primary => MessageBoxResult.Yes, 
            DialogChoice.Secondary => MessageBoxResult.No, 
            _ => MessageBoxResult.Cancel, 
        };
    }

    internal static MessageBoxResult ShowYesNoCancelWithOptions(string caption, string message, DialogIcon messageType, bool wrapText)
    {
        return ShowThreeButtonDialog(caption, message, LocalizationResources_Global.Yes, LocalizationResources_Global.No, LocalizationResources_Global.Cancel, wrapText, messageType) switch
        {
            DialogChoice.Primary => MessageBoxResult.Yes, 
            DialogChoice.Secondary => MessageBoxResult.No, 
            _ => MessageBoxResult.Cancel, 
        };
    }

    /// <summary>
    /// Primary means update and Secondary means continue without updating. Anything else, such as
    /// the third button labelled Cancel, maps to UpdateChoice.Cancel.
    /// </summary>
    internal static UpdateChoice ShowUpdatePrompt(string caption, string message, DialogIcon messageType, bool wrapText)
    {
        return ShowThreeButtonDialog(caption, message, LocalizationResources_Global.Update, LocalizationResources_Global.ContinueWOUpdating, LocalizationResources_Global.Cancel, wrapText, messageType) switch
        {
            DialogChoice.Primary => UpdateChoice.Update, 
            DialogChoice.Secondary => UpdateChoice.ContinueWithoutUpdating, 
            _ => UpdateChoice.Cancel, 
        };
    }

    /// <summary>
    /// This two-button variant has no continue-without-updating path, so the second button and any
    /// other outcome give UpdateChoice.Cancel.
    /// </summary>
    internal static UpdateChoice ShowUpdateCheck(string caption, string message, DialogIcon messageType, bool wrapText)
    {
        return ShowTwoButtonDialog(caption, message, LocalizationResources_Global.Update, LocalizationResources_Global.Cancel, wrapText, messageType) switch
        {
            DialogChoice.Primary => UpdateChoice.Update, 
            _ => UpdateChoice.Cancel, 
        };
    }

    /// <summary>
    /// Each private builder creates the dialog with a fixed ButtonLayout, overwrites the button
    /// Content with the given labels and returns the raw DialogChoice for the public methods to
    /// map. Labels are not checked here, so callers supply the defaults.
    /// </summary>
    private static DialogChoice ShowOkDialog(string caption, string message, string localizedLabelOK, bool wrapText, DialogIcon messageType)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, message, ButtonLayout.OK, messageType, wrapText);
        dialog.primaryButton.Content = localizedLabelOK;
        dialog.ShowDialog();
        return dialog.GetOutcome();
    }

    /// <summary>
    /// The OKCancel layout serves every two-button prompt, including Yes/No and Update/Cancel, and
    /// only the labels differ.
    /// </summary>
    private static DialogChoice ShowTwoButtonDialog(string caption, string message, string localizedLabelOK, string localizedLabelCancel, bool wrapText, DialogIcon messageType)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, message, ButtonLayout.OKCancel, messageType, wrapText);
        dialog.primaryButton.Content = localizedLabelOK;
        dialog.secondaryButton.Content = localizedLabelCancel;
        dialog.ShowDialog();
        return dialog.GetOutcome();
    }

    /// <summary>
    /// The primary, secondary and tertiary buttons take the first, second and third labels in that
    /// order.
    /// </summary>
    private static DialogChoice ShowThreeButtonDialog(string caption, string message, string localizedLabelYes, string localizedLabelNo, string localizedLabelCancel, bool wrapText, DialogIcon messageType)
    {
        App.Dialogs.MessageDialog dialog = new App.Dialogs.MessageDialog(caption, message, ButtonLayout.YesNoCancel, messageType, wrapText);
        dialog.primaryButton.Content = localizedLabelYes;
        dialog.secondaryButton.Content = localizedLabelNo;
        dialog.tertiaryButton.Content = localizedLabelCancel;
        dialog.ShowDialog();
        return dialog.GetOutcome();
    }
}
