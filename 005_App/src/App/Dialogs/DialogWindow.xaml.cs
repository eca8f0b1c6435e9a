/*
 * Hosts dialog content as a WPF window and exposes DataContext and ShowDialog through explicitly
 * implemented IDialogHost members that forward straight to the base Window.
 */
using System.Windows;

namespace App.Dialogs
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public sealed partial class DialogWindow : Window, IDialogHost
    {
        public DialogWindow()
        {
            InitializeComponent();
        }

        object IDialogHost.GetDataContext()
        {
            return DataContext;
        }

        void IDialogHost.SetDataContext(object value)
        {
            DataContext = value;
        }

        bool? IDialogHost.ShowDialog()
        {
            return base.ShowDialog();
        }
    }
}
