namespace Shell
{
    /// <summary>Which buttons the message dialog shows.</summary>
    public enum DialogButtons
    {
        OK,
        Ok = OK,
        OKCancel,
        OkCancel = OKCancel,
        YesNoCancel,
    }

    /// <summary>
    /// The button the dialog was closed with. The click handlers record OK / Yes / No / Abort for
    /// the primary, second, third and close buttons; MessageBoxHelper reads the same values under
    /// the Btn… names.
    /// </summary>
    internal enum DialogChoice
    {
        None,
        BtnPrimaryClicked,
        OK = BtnPrimaryClicked,
        BtnSecondaryClicked,
        Yes = BtnSecondaryClicked,
        BtnTertiaryClicked,
        No = BtnTertiaryClicked,
        BtnCloseClicked,
        Abort = BtnCloseClicked,
    }

    /// <summary>The icon the message dialog shows.</summary>
    public enum MessageKind
    {
        None,
        Information,
        Question,
        Warning,
        Error,
    }

    internal sealed partial class MessageDialog
    {
        internal MessageDialog(string message, bool showCloseButton)
            : this(string.Empty, message, DialogButtons.OK, MessageKind.None, showCloseButton)
        {
        }

        internal MessageDialog(string caption, string message, bool showCloseButton)
            : this(caption, message, DialogButtons.OK, MessageKind.None, showCloseButton)
        {
        }

        internal MessageDialog(string caption, string message, DialogButtons buttons, bool showCloseButton)
            : this(caption, message, buttons, MessageKind.None, showCloseButton)
        {
        }
    }
}
