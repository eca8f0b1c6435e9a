/*
 * Wraps Shell.MessageDialog in static calls that show it modally and turn the pressed button into
 * a result. The ShowMessage overloads pass their arguments straight to a dialog constructor and
 * return the dialog's own GetResult. The labelled variants go through the private
 * MessageDialogShow overloads, which choose a one-, two- or three-button layout from how many
 * labels they receive, write those labels onto the buttons, and return a DialogChoice. Each public
 * caller then maps that choice to a MessageBoxResult or an UpdateChoice. Blank or null labels fall
 * back to the localized defaults OK_Upper, Cancel, Yes or No.
 */
using LocalizationResources;
using static LocalizationResources.LocalizationResources_Global;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shell;

public static partial class MessageBoxHelper
{
    public static MessageBoxResult ShowMessage(string messageBoxText, bool bTopmost)
    {
        var oMessageBox = new Shell.MessageDialog(messageBoxText, bTopmost);
        oMessageBox.ShowDialog();

        return oMessageBox.GetResult();
    }
    public static MessageBoxResult ShowMessage(string messageBoxText, string caption, bool bTopmost)
    {
        var oMessageBox = new Shell.MessageDialog(caption, messageBoxText, bTopmost);
        oMessageBox.ShowDialog();

        return oMessageBox.GetResult();
    }
    /// <summary>
    /// This overload passes caption to the same single-text constructor that the first overload
    /// uses for message text.
    /// </summary>
    public static MessageBoxResult ShowMessage(Window _oWindow, string caption, bool bTopmost)
    {
        // Owner is assigned in the initializer so it is in place before ShowDialog makes the
        // dialog modal to that window.
        var oMessageBox = new Shell.MessageDialog(caption, bTopmost) { Owner = _oWindow };
        oMessageBox.ShowDialog();

        return oMessageBox.GetResult();
    }

    public static MessageBoxResult ShowMessage(Window _oWindow, string messageBoxText, string caption, bool bTopmost)
    {
        var oMessageBox = new Shell.MessageDialog(caption, messageBoxText, bTopmost) { Owner = _oWindow };
        oMessageBox.ShowDialog();

        return oMessageBox.GetResult();
    }

    public static MessageBoxResult ShowMessage(string messageBoxText, string caption, DialogButtons button, bool bTopmost)
    {
        var oMessageBox = new Shell.MessageDialog(caption, messageBoxText, button, bTopmost);
        oMessageBox.ShowDialog();

        return oMessageBox.GetResult();
    }

    public static MessageBoxResult ShowMessage(string messageBoxText, string caption, DialogButtons button, MessageBoxImage icon, bool bTopmost)
    {
        var oMessageBox = new Shell.MessageDialog(caption, messageBoxText, button, icon, bTopmost);
        oMessageBox.ShowDialog();

        return oMessageBox.GetResult();
    }

    /// <summary>
    /// This builds the dialog directly rather than through MessageDialogShow, so the caller
    /// receives GetResult instead of a mapped DialogChoice. Only the primary button's text is
    /// replaced.
    /// </summary>
    public static MessageBoxResult ShowMessageWithCustomOk(string messageBoxText, string caption, bool remember, string okBttnText)
    {
        var oMessageBox = new Shell.MessageDialog(caption, messageBoxText, DialogButtons.Ok, remember);
        oMessageBox.PrimaryButton.Content = string.IsNullOrWhiteSpace(okBttnText) ? OK_Upper : okBttnText;
        oMessageBox.ShowDialog();

        return oMessageBox.GetResult();
    }
    public static MessageBoxResult ShowMessageWithButtons(string messageBoxText, string caption, MessageKind kind, bool bTopmost, string okBttnText)
    {
        okBttnText = string.IsNullOrWhiteSpace(okBttnText) ? OK_Upper : okBttnText;

        // Only the primary button counts as OK; any other outcome from the one-button dialog is
        // reported as Cancel.
        switch (MessageDialogShow(messageBoxText, caption, okBttnText, bTopmost, kind))
        {
            case Shell.DialogChoice.BtnPrimaryClicked:
                return MessageBoxResult.OK;
            default:
                return MessageBoxResult.Cancel;
        }
    }
    /// <summary>
    /// Normalizes the labels here and again in ShowOkCancelWithLayout; the second pass changes
    /// nothing because both labels are already non-blank.
    /// </summary>
    public static MessageBoxResult ShowOkCancel(string messageBoxText, string caption, bool bTopmost, string primaryBttn, string secondaryBttn)
    {
        primaryBttn = string.IsNullOrWhiteSpace(primaryBttn) ? OK_Upper : primaryBttn;
        secondaryBttn = string.IsNullOrWhiteSpace(secondaryBttn) ? Cancel : secondaryBttn;

        return ShowOkCancelWithLayout(messageBoxText, caption, MessageKind.None, bTopmost, primaryBttn, secondaryBttn);
    }



    public static MessageBoxResult ShowOkCancelWithLayout(string messageBoxText, string caption, MessageKind kind, bool bTopmost, string primaryBttn, string secondaryBttn)
    {
        primaryBttn = string.IsNullOrWhiteSpace(primaryBttn) ? OK_Upper : primaryBttn;
        secondaryBttn = string.IsNullOrWhiteSpace(secondaryBttn) ? Cancel : secondaryBttn;

        // Only a primary click gives OK, and every other choice, including the secondary button,
        // gives Cancel.
        switch (MessageDialogShow(messageBoxText, caption, primaryBttn, secondaryBttn, bTopmost, kind))
        {
            case Shell.DialogChoice.BtnPrimaryClicked:
                return MessageBoxResult.OK;
            default:
                return MessageBoxResult.Cancel;
        }
    }
    public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, MessageKind kind, bool bTopmost, string primaryBttn, string  secondaryBttn)
    {
        primaryBttn = string.IsNullOrWhiteSpace(primaryBttn) ? Yes : primaryBttn;
        secondaryBttn = string.IsNullOrWhiteSpace(secondaryBttn) ? No : secondaryBttn;

        // The local variable is named MessageBoxResult and hides the type, which is why the
        // returns below spell out System.Windows.MessageBoxResult.
        var MessageBoxResult = MessageDialogShow(messageBoxText, caption, primaryBttn, secondaryBttn, bTopmost, kind);
        switch (MessageBoxResult)
        {
            case Shell.DialogChoice.BtnPrimaryClicked:
                return System.Windows.MessageBoxResult.Yes;
            case Shell.DialogChoice.BtnSecondaryClicked:
                return System.Windows.MessageBoxResult.No;
            // Any choice besides primary or secondary becomes Cancel, so this two-button prompt
            // can return three values.
            default:
                return System.Windows.MessageBoxResult.Cancel;
        }
    }
    /// <summary>
    /// The labels are fixed as Yes, No and Cancel, and MessageKind.None is used;
    /// ShowYesNoCancelWithLayout differs only in taking the kind from its caller.
    /// </summary>
    public static MessageBoxResult ShowYesNoCancel(string messageBoxTxt, string caption, bool bTopmost)
    {
        switch (MessageDialogShow(messageBoxTxt, caption, Yes, No, Cancel, bTopmost, MessageKind.None))
        {
            case Shell.DialogChoice.BtnPrimaryClicked:
                return MessageBoxResult.Yes;
            case Shell.DialogChoice.BtnSecondaryClicked:
                return MessageBoxResult.No;
            default:
                return MessageBoxResult.Cancel;
        }
    }
    internal static MessageBoxResult ShowYesNoCancelWithLayout(string messageBoxTxt, string caption, MessageKind kind, bool bTopmost)
    {    
        switch (MessageDialogShow(messageBoxTxt, caption, Yes, No, Cancel, bTopmost, kind))
        {
            case Shell.DialogChoice.BtnPrimaryClicked:
                return MessageBoxResult.Yes;
            case Shell.DialogChoice.BtnSecondaryClicked:
                return MessageBoxResult.No;
            default:
                return MessageBoxResult.Cancel;
        }
    }
    /// <summary>
    /// Three-button prompt: Update maps to UpdateChoice.Update, ContinueWOUpdating to Continue, and
    /// anything else, including the third button, to Cancel.
    /// </summary>
    internal static UpdateChoice ShowUpdateChoice(string messageBoxTxt, string caption, MessageKind kind, bool bTopmost)
    {
        switch (MessageDialogShow(messageBoxTxt, caption, Update, ContinueWOUpdating, Cancel, bTopmost, kind))
        {
            case Shell.DialogChoice.BtnPrimaryClicked:
                return UpdateChoice.Update;
            case Shell.DialogChoice.BtnSecondaryClicked:
                return UpdateChoice.Continue;
            default:
                return UpdateChoice.Cancel;
        }
    }
    /// <summary>
    /// Two-button form of ShowUpdateChoice. The secondary button is labelled Cancel, and every
    /// outcome except a primary click maps to UpdateChoice.Cancel.
    /// </summary>
    internal static UpdateChoice ShowUpdatePrompt(string messageBoxTxt, string caption, MessageKind kind, bool bTopmost)
    {
        switch (MessageDialogShow(messageBoxTxt, caption , Update, Cancel, bTopmost, kind))
        {
            case Shell.DialogChoice.BtnPrimaryClicked:
                return UpdateChoice.Update;
            default:
                return UpdateChoice.Cancel;
        }
    }
    /// <summary>
    /// One label selects the Ok layout, and the label then overrides the primary button's text.
    /// </summary>
    static Shell.DialogChoice MessageDialogShow(string messageBoxText, string caption, string primaryBttnContent,
        bool bTopmost, MessageKind kind)
    {
        var _oMessageBox = new Shell.MessageDialog(caption, messageBoxText, DialogButtons.Ok, kind, bTopmost);
        _oMessageBox.PrimaryButton.Content = primaryBttnContent;
        _oMessageBox.ShowDialog();
        return _oMessageBox.GetChoice();
    }
    /// <summary>
    /// Two labels select the OkCancel layout, whatever the callers mean by them, for example Yes/No
    /// in ShowYesNo or Update/Cancel in ShowUpdatePrompt.
    /// </summary>
    static Shell.DialogChoice MessageDialogShow(string messageBoxText, string caption, string primaryBttnContent, string secondaryBttnContent,
        bool bTopmost, MessageKind kind)
    {
        var _oMessageBox = new Shell.MessageDialog(caption, messageBoxText, DialogButtons.OkCancel, kind, bTopmost);
        _oMessageBox.PrimaryButton.Content = primaryBttnContent;
        _oMessageBox.SecondaryButton.Content = secondaryBttnContent;
        _oMessageBox.ShowDialog();
        return _oMessageBox.GetChoice();
    }
    /// <summary>
    /// Three labels select the YesNoCancel layout. The labels are written only after construction,
    /// so they replace whatever text that layout puts on the buttons.
    /// </summary>
    static Shell.DialogChoice MessageDialogShow(string messageBoxText,string caption, string primaryBttnContent,
        string secondaryBttnContent, string thirdBttnContent, bool bTopmost, MessageKind kind)
    {
        var apiTypesSelectWindow = new Shell.MessageDialog(caption, messageBoxText, DialogButtons.YesNoCancel, kind, bTopmost);
        apiTypesSelectWindow.PrimaryButton.Content = primaryBttnContent;
        apiTypesSelectWindow.SecondaryButton.Content = secondaryBttnContent;
        apiTypesSelectWindow.TertiaryButton.Content = thirdBttnContent;
        apiTypesSelectWindow.ShowDialog();
        return apiTypesSelectWindow.GetChoice();
    }
}
