using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// Asks what to do with a file or folder that already exists at the transfer's target, and
    /// hands the answer to the session's waiting transfer; closing the dialog cancels it.
    /// </summary>
    internal sealed partial class DeviceInfoDialog : Window
    {
        private static readonly TransferAnswer[] FileAnswers = { TransferAnswer.Overwrite, TransferAnswer.OverwriteAll, TransferAnswer.Resume, TransferAnswer.ResumeAll, TransferAnswer.Skip, TransferAnswer.SkipAll, TransferAnswer.Cancel };
        private static readonly TransferAnswer[] FolderAnswers = { TransferAnswer.Overwrite, TransferAnswer.OverwriteAll, TransferAnswer.Skip, TransferAnswer.SkipAll, TransferAnswer.Cancel };

        private readonly RemoteDeviceSession session;
        private TransferAnswer answer = TransferAnswer.Cancel;

        public DeviceInfoDialog(RemoteDeviceSession session, bool isFolder, string path)
        {
            InitializeComponent();
            this.session = session;
            Title = path;
            PathText.Text = path;
            foreach (TransferAnswer choice in isFolder ? FolderAnswers : FileAnswers)
            {
                var button = new Button { Content = choice.ToString(), Margin = new Thickness(0, 0, 8, 0), MinWidth = 80 };
                button.Click += (sender, e) =>
                {
                    answer = choice;
                    Close();
                };
                AnswerButtons.Children.Add(button);
            }

            Closed += (sender, e) => this.session.SignalTransferResult(answer, false);
        }
    }
}
