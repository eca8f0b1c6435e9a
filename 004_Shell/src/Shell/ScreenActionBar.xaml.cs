namespace Shell
{
    /// <summary>The remote screen's buttons (screenshot and the two the pop-out copies the state of).</summary>
    internal sealed partial class ScreenActionBar
    {
        public ScreenActionBar()
        {
            InitializeComponent();
        }
    }
}
