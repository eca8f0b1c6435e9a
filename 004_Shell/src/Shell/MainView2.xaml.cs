using System.Windows.Controls;

namespace Shell
{
    /// <summary>The title strip's overlay panel (shown and hidden by its toggle).</summary>
    internal sealed partial class MainView2 : UserControl
    {
        public MainView2()
        {
            InitializeComponent();
        }
    }
}
