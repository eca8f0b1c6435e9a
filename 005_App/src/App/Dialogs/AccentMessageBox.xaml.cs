/*
 * Shows a message window with a caption, text, a set of visible buttons and an icon, all fixed
 * once in a constructor, and records the user's choice when a button is clicked. Each constructor
 * loads the XAML, sets the close button, text and caption, then calls SetButtonConfig and one
 * SetImage overload, so the layout is complete before the window is shown. Every click handler
 * stores a DialogChoice through SetOutcome and then closes the window, so a caller reads
 * GetOutcome once the window has closed. The MessageBoxResult field is changed only through
 * SetResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Dialogs
{
    /// <summary>
    /// Interaction logic for AccentMessageBox.xaml
    /// </summary>
    internal sealed partial class MessageDialog : Window
    {
        /// <summary>
        /// Starts as None and is assigned only in SetResult; no click handler here writes it, so
        /// GetResult returns None unless a caller has set it.
        /// </summary>
        private MessageBoxResult result = MessageBoxResult.None;
        /// <summary>
        /// Holds the choice written by the click handlers; until one of them runs, GetOutcome
        /// returns the default DialogChoice value.
        /// </summary>
        private DialogChoice resulccheckbox;
        /// <summary>
        /// Builds the dialog for a MessageBoxImage icon. InitializeComponent must run first because
        /// every later step writes to named XAML elements.
        /// </summary>
        internal MessageDialog(string cpt, string msg, ButtonLayout btn, MessageBoxImage mbx, bool showCloseButton = false)
        {

            InitializeComponent();
            // Collapsed rather than Hidden, so a close button that is not shown takes no layout
            // space; it is visible only when showCloseButton is true.
            closeButton.Visibility = showCloseButton == false ? Visibility.Collapsed : Visibility.Visible;
            messageText.Text = msg;
            Caption = cpt;

            SetButtonConfig(btn);
            SetImage(mbx);

        }
        /// <summary>
        /// Takes the same steps as the other constructor, but the icon comes from a DialogIcon
        /// value and goes to the matching SetImage overload.
        /// </summary>
        internal MessageDialog(string cpt, string msg, ButtonLayout btn, DialogIcon ico, bool showCloseButton = false)
        {

            InitializeComponent();
            closeButton.Visibility = showCloseButton == false ? Visibility.Collapsed : Visibility.Visible;
            messageText.Text = msg;
            Caption = cpt;

            SetButtonConfig(btn);
            SetImage(ico);
        }
        /// <summary>
        /// Reads and writes the caption text element directly, so the caption has no separate
        /// backing state.
        /// </summary>
        internal string Caption
        {
            get { return captionText.Text; }
            set { captionText.Text = value; }
        }
        public MessageBoxResult GetResult()
        {
            return result;
        }
        public void SetResult(MessageBoxResult value)
        {
            this.result = value;
        }
        public DialogChoice GetOutcome()
        {
            return resulccheckbox;
        }
        public void SetOutcome(DialogChoice value)
        {
            resulccheckbox = value;
        }
        /// <summary>
        /// Maps a MessageBoxButton value to the three buttons: OK shows only the primary, OKCancel
        /// and YesNo show primary and secondary, and YesNoCancel shows all three. Any other value
        /// matches no case and leaves every button as it was.
        /// </summary>
        private void SetButtonConfig(MessageBoxButton boxbuttons)
        {
            switch (boxbuttons)
            {
                case MessageBoxButton.OK:
                    {
                        primaryButton.Visibility = Visibility.Visible;
                        secondaryButton.Visibility = tertiaryButton.Visibility = Visibility.Collapsed;
                        break;
                    }
                case MessageBoxButton.OKCancel:
                    {
                        primaryButton.Visibility = secondaryButton.Visibility = Visibility.Visible;
                        tertiaryButton.Visibility = Visibility.Collapsed;
                        break;
                    }
                case MessageBoxButton.YesNo:
                    {
                        primaryButton.Visibility = secondaryButton.Visibility = Visibility.Visible;
                        tertiaryButton.Visibility = Visibility.Collapsed;
                        break;
                    }
                case MessageBoxButton.YesNoCancel:
                    {
                        primaryButton.Visibility = secondaryButton.Visibility = tertiaryButton.Visibility = Visibility.Visible;
                        break;
                    }
            }
        }
        /// <summary>
        /// Each case here only sets buttons to Visible and never collapses the rest, so for OK the
        /// secondary and tertiary buttons keep whatever visibility they had before the call. Any
        /// value other than OK, OKCancel or YesNoCancel falls to the default branch, which
        /// collapses all three buttons.
        /// </summary>
        private void SetButtonConfig(ButtonLayout boxbuttons)
        {
            switch (boxbuttons)
            {
                case ButtonLayout.OK:
                    {
                        primaryButton.Visibility = Visibility.Visible;
                        break;
                    }
                case ButtonLayout.OKCancel:
                    {
                        primaryButton.Visibility = secondaryButton.Visibility = Visibility.Visible;
                        break;
                    }
                case ButtonLayout.YesNoCancel:
                    {
                        primaryButton.Visibility = secondaryButton.Visibility = tertiaryButton.Visibility = Visibility.Visible;
                        break;
                    }
                default:
                    {
                        primaryButton.Visibility = secondaryButton.Visibility = tertiaryButton.Visibility = Visibility.Collapsed;
                        break;
                    }
            }
        }
        /// <summary>
        /// Shows exactly one of the four icons and collapses the other three. The locals only alias
        /// icons and the Collapsed value, so every icon that does not match ends Collapsed. For
        /// example, Error leaves errorIcon visible and hides the warning, question and information
        /// icons. Any other value collapses all four.
        /// </summary>
        private void SetImage(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Warning:
                    {
                        warningIcon.Visibility = Visibility.Visible;
                        var collaps = questionIcon;
                        var statictFr = errorIcon;
                        var tdiaglo = informationIcon;
                        var collapsVis = Visibility.Collapsed;
                        var vis = Visibility.Collapsed;
                        tdiaglo.Visibility = collapsVis = vis;
                        statictFr.Visibility = collapsVis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
                case MessageBoxImage.Question:
                    {
                        questionIcon.Visibility = Visibility.Visible;
                        var collaps = errorIcon;
                        var statictFr = warningIcon;
                        var tdiaglo = informationIcon;
                        var collapsVis = Visibility.Collapsed;
                        var vis = Visibility.Collapsed;
                        statictFr.Visibility = tdiaglo.Visibility = vis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
                case MessageBoxImage.Information:
                    {
                        informationIcon.Visibility = Visibility.Visible;
                        var collaps = errorIcon;
                        var statictFr = warningIcon;
                        var tdiaglo = questionIcon;
                        var collapsVis = Visibility.Collapsed;
                        tdiaglo.Visibility = collapsVis = Visibility.Collapsed;
                        statictFr.Visibility = collapsVis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
                case MessageBoxImage.Error:
                    {
                        errorIcon.Visibility = Visibility.Visible;
                        var collaps = warningIcon;
                        var statictFr = questionIcon;
                        var tdiaglo = informationIcon;
                        var collapsVis = Visibility.Collapsed;
                        tdiaglo.Visibility = collapsVis;
                        statictFr.Visibility = collapsVis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
                default:
                    {
                        var collaps = warningIcon;
                        var statictFr = questionIcon;
                        var tdiaglo = informationIcon;
                        var collapsVis = Visibility.Collapsed;
                        errorIcon.Visibility = collapsVis;
                        tdiaglo.Visibility = collapsVis;
                        statictFr.Visibility = collapsVis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
            }
        }


        /// <summary>
        /// Applies the same rule as the MessageBoxImage overload, one icon visible and three
        /// collapsed, keyed on DialogIcon. Values other than Warning, Question, Information and
        /// Error hide every icon.
        /// </summary>
        private void SetImage(DialogIcon image)
        {
            switch (image)
            {
                case DialogIcon.Warning:
                    {
                        warningIcon.Visibility = Visibility.Visible;
                        var collaps = questionIcon;
                        var statictFr = errorIcon;
                        var tdiaglo = informationIcon;
                        var collapsVis = Visibility.Collapsed;
                        var vis = Visibility.Collapsed;
                        tdiaglo.Visibility = collapsVis = vis;
                        statictFr.Visibility = collapsVis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
                case DialogIcon.Question:
                    {
                        questionIcon.Visibility = Visibility.Visible;
                        var collaps = errorIcon;
                        var statictFr = warningIcon;
                        var tdiaglo = informationIcon;
                        var collapsVis = Visibility.Collapsed;
                        var vis = Visibility.Collapsed;
                        statictFr.Visibility = tdiaglo.Visibility = vis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
                case DialogIcon.Information:
                    {
                        informationIcon.Visibility = Visibility.Visible;
                        var collaps = errorIcon;
                        var statictFr = warningIcon;
                        var tdiaglo = questionIcon;
                        var collapsVis = Visibility.Collapsed;
                        tdiaglo.Visibility = collapsVis = Visibility.Collapsed;
                        statictFr.Visibility = collapsVis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
                case DialogIcon.Error:
                    {
                        errorIcon.Visibility = Visibility.Visible;
                        var collaps = warningIcon;
                        var statictFr = questionIcon;
                        var tdiaglo = informationIcon;
                        var collapsVis = Visibility.Collapsed;
                        tdiaglo.Visibility = collapsVis;
                        statictFr.Visibility = collapsVis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
                default:
                    {
                        var collaps = warningIcon;
                        var statictFr = questionIcon;
                        var tdiaglo = informationIcon;
                        var collapsVis = Visibility.Collapsed;
                        errorIcon.Visibility = collapsVis;
                        tdiaglo.Visibility = collapsVis;
                        statictFr.Visibility = collapsVis;
                        collaps.Visibility = collapsVis;
                        break;
                    }
            }
        }


        /// <summary>
        /// The outcome is stored before Close, so it is already in place when the window closes and
        /// the caller reads GetOutcome.
        /// </summary>
        private void primaryButton_Click(object sender, RoutedEventArgs e)
        {
            SetOutcome(DialogChoice.Primary);
            this.Close();
        }
        private void secondaryButton_Click(object sender, RoutedEventArgs e)
        {
            SetOutcome(DialogChoice.Secondary);
            this.Close();
        }

        private void tertiaryButton_Click(object sender, RoutedEventArgs e)
        {
            SetOutcome(DialogChoice.Tertiary);
            this.Close();
        }

        /// <summary>
        /// Records DialogChoice.None, which lets a close-button dismissal be told apart from the
        /// three choice buttons.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            SetOutcome(DialogChoice.None);
            this.Close();
        }
    }
}
