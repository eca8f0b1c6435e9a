using System.Windows;

namespace Shell
{
    /// <summary>The saved devices list (add, edit, remove) that the connection dialog opens.</summary>
    internal sealed partial class DialogWindow : Window
    {
        public DialogWindow(LocalDevicesViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
