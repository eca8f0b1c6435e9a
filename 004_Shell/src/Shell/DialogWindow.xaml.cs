/*
 * Shows a message with a caption, up to three buttons and at most one of four icons, all set once
 * in the constructor. The buttons come from the program's DialogButtons enum, and the icon from
 * either WPF's MessageBoxImage or the program's MessageKind. Each constructor loads the XAML,
 * fills in the text, then picks buttons and icon through the matching ShowButtons and ShowIcon
 * overloads. Clicking a button records a DialogChoice and closes the window, and callers read it
 * back through GetChoice. A separate MessageBoxResult slot is exposed through GetResult and
 * SetResult, and none of the handlers here write it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Shell {
    
    internal sealed partial class MessageDialog : System.Windows.Window {
        
        /// <summary>
        /// Changes only through SetResult, so it stays at default(MessageBoxResult), which is None,
        /// unless a caller sets it.
        /// </summary>
        private System.Windows.MessageBoxResult result;
        
        /// <summary>
        /// Written by the click handlers just before closing. If the window closes any other way,
        /// it keeps what it held before, which starts as default(DialogChoice).
        /// </summary>
        private DialogChoice choice;
        
        /// <summary>
        /// InitializeComponent must run first because it creates the named elements such as
        /// CloseButton and MessageText. A hidden close button still takes its layout space, since
        /// Hidden is used rather than Collapsed.
        /// </summary>
        internal MessageDialog(string caption, string message, DialogButtons buttons, System.Windows.MessageBoxImage image, bool showCloseButton = false) {
            this.InitializeComponent();
            this.CloseButton.Visibility = (showCloseButton ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden);
            this.MessageText.Text = message;
            this.Caption = caption;
            this.ShowButtons(buttons);
            this.ShowIcon(image);
        }
        
        /// <summary>
        /// Follows the same steps as the other constructor but takes MessageKind for the icon. Both
        /// constructors route buttons through the DialogButtons overload.
        /// </summary>
        internal MessageDialog(string caption, string message, DialogButtons buttons, MessageKind kind, bool showCloseButton = false) {
            this.InitializeComponent();
            this.CloseButton.Visibility = (showCloseButton ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden);
            this.MessageText.Text = message;
            this.Caption = caption;
            this.ShowButtons(buttons);
            this.ShowIcon(kind);
        }
        
        /// <summary>
        /// The caption is kept only in the CaptionText element, so reading it returns whatever that
        /// text block currently shows.
        /// </summary>
        internal string Caption {
            get {
                return this.CaptionText.Text;
            }
            set {
                this.CaptionText.Text = value;
            }
        }
        
        public System.Windows.MessageBoxResult GetResult() {
            return this.result;
        }
        
        public void SetResult(System.Windows.MessageBoxResult value) {
            this.result = value;
        }
        
        public DialogChoice GetChoice() {
            return this.choice;
        }
        
        public void SetChoice(DialogChoice value) {
            this.choice = value;
        }
        
        /// <summary>
        /// Each case sets all three buttons, so the result does not depend on their earlier
        /// visibility; OKCancel and YesNo give the same two-button layout. A value outside these
        /// four cases returns without changing anything.
        /// </summary>
        private void ShowButtons(System.Windows.MessageBoxButton buttons) {
            switch (buttons)
            {
                case System.Windows.MessageBoxButton.OK:
                this.PrimaryButton.Visibility = System.Windows.Visibility.Visible;
                this.SecondaryButton.Visibility = System.Windows.Visibility.Collapsed;
                this.TertiaryButton.Visibility = System.Windows.Visibility.Collapsed;
                return;
                case System.Windows.MessageBoxButton.OKCancel:
                this.PrimaryButton.Visibility = System.Windows.Visibility.Visible;
                this.SecondaryButton.Visibility = System.Windows.Visibility.Visible;
                this.TertiaryButton.Visibility = System.Windows.Visibility.Collapsed;
                return;
                case System.Windows.MessageBoxButton.YesNoCancel:
                this.PrimaryButton.Visibility = System.Windows.Visibility.Visible;
                this.SecondaryButton.Visibility = System.Windows.Visibility.Visible;
                this.TertiaryButton.Visibility = System.Windows.Visibility.Visible;
                return;
                case System.Windows.MessageBoxButton.YesNo:
                this.PrimaryButton.Visibility = System.Windows.Visibility.Visible;
                this.SecondaryButton.Visibility = System.Windows.Visibility.Visible;
                this.TertiaryButton.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
        }
        
        /// <summary>
        /// A matched case only makes its listed buttons Visible; the other buttons keep whatever
        /// visibility they already have. A value that matches no case falls past the switch and
        /// collapses all three buttons.
        /// </summary>
        private void ShowButtons(DialogButtons buttons) {
            switch (buttons) {
                case DialogButtons.OK:
                this.PrimaryButton.Visibility = System.Windows.Visibility.Visible;
                return;
                case DialogButtons.OKCancel:
                this.PrimaryButton.Visibility = System.Windows.Visibility.Visible;
                this.SecondaryButton.Visibility = System.Windows.Visibility.Visible;
                return;
                case DialogButtons.YesNoCancel:
                this.PrimaryButton.Visibility = System.Windows.Visibility.Visible;
                this.SecondaryButton.Visibility = System.Windows.Visibility.Visible;
                this.TertiaryButton.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            this.PrimaryButton.Visibility = System.Windows.Visibility.Collapsed;
            this.SecondaryButton.Visibility = System.Windows.Visibility.Collapsed;
            this.TertiaryButton.Visibility = System.Windows.Visibility.Collapsed;
        }
        
        /// <summary>
        /// The four named images each leave exactly one icon visible, and any other value hides all
        /// four. Because MessageBoxImage members share values, Exclamation shows the warning icon,
        /// Hand and Stop show the error icon, and Asterisk shows the information icon. None reaches
        /// the default branch.
        /// </summary>
        private void ShowIcon(System.Windows.MessageBoxImage image) {
            switch (image)
            {
                case System.Windows.MessageBoxImage.Warning:
                {
                    this.WarningIcon.Visibility = System.Windows.Visibility.Visible;
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.InformationIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                case System.Windows.MessageBoxImage.Error:
                {
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Visible;
                    this.InformationIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                case System.Windows.MessageBoxImage.Information:
                {
                    this.InformationIcon.Visibility = System.Windows.Visibility.Visible;
                    this.WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                case System.Windows.MessageBoxImage.Question:
                {
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Visible;
                    this.InformationIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
             
                default:
                {
                    this.InformationIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
            }
        }
        
        /// <summary>
        /// Mirrors the MessageBoxImage overload case for case, so matching kinds and images produce
        /// the same icon layout.
        /// </summary>
        private void ShowIcon(MessageKind kind) {
            switch (kind)
            {
                case MessageKind.Warning:
                {
                    this.WarningIcon.Visibility = System.Windows.Visibility.Visible;
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.InformationIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                case MessageKind.Error:
                {
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Visible;
                    this.InformationIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                case MessageKind.Information:
                {
                    this.InformationIcon.Visibility = System.Windows.Visibility.Visible;
                    this.WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
                case MessageKind.Question:
                {
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Visible;
                    this.InformationIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
             
                default:
                {
                    this.InformationIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.ErrorIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.WarningIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.QuestionIcon.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
            }
        }

        /// <summary>
        /// Each button handler sets its choice before Close, so the choice is in place once the
        /// window has closed. The mapping is fixed per button whatever set is shown: first button
        /// OK, second Yes, third No.
        /// </summary>
        private void OnPrimaryClick(object sender, RoutedEventArgs e) {
            this.SetChoice(DialogChoice.OK);
            this.Close();
        }

        private void OnSecondaryClick(object sender, RoutedEventArgs e) {
            this.SetChoice(DialogChoice.Yes);
            this.Close();
        }

        private void OnTertiaryClick(object sender, RoutedEventArgs e) {
            this.SetChoice(DialogChoice.No);
            this.Close();
        }
        
        /// <summary>
        /// The optional close button reports Abort, which keeps a dismissal apart from the three
        /// answer buttons.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e) {
            this.SetChoice(DialogChoice.Abort);
            this.Close();
        }
    }
}
