using System.Windows.Controls;

namespace Configurator
{
    /// <summary>
    /// Sign-in through an external identity provider (MainWindow.ExternalLoginLink). Its view model,
    /// LoginViewModel over AppContext.Session, comes with the sign-in work ([15 of 15]).
    /// </summary>
    public partial class ExternalLoginPage : Page
    {
        public ExternalLoginPage() => InitializeComponent();
    }
}
