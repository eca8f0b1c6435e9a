using System.Windows.Controls;

namespace Configurator
{
    /// <summary>
    /// Sign-in through an external identity provider (MainWindow.ExternalLoginLink), over the
    /// session's LoginViewModel.
    /// </summary>
    public partial class ExternalLoginPage : Page
    {
        public ExternalLoginPage()
        {
            InitializeComponent();
            DataContext = LoginViewModel.Shared;
        }
    }
}
