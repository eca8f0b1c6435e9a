namespace App.Dialogs
{
    internal sealed partial class MessageDialog
    {
        internal MessageDialog(string cpt, bool showCloseButton = false)
            : this(cpt, string.Empty, ButtonLayout.OK, DialogIcon.None, showCloseButton)
        {
        }

        internal MessageDialog(string cpt, string msg, bool showCloseButton = false)
            : this(cpt, msg, ButtonLayout.OK, DialogIcon.None, showCloseButton)
        {
        }

        internal MessageDialog(string cpt, string msg, ButtonLayout btn, bool showCloseButton = false)
            : this(cpt, msg, btn, DialogIcon.None, showCloseButton)
        {
        }
    }
}
