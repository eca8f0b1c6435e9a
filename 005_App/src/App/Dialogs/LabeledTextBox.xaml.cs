using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace App.Dialogs
{
    public sealed partial class LabeledTextBox : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public LabeledTextBox()
        {
            InitializeComponent();
            // Binding to itself lets the XAML bind directly to Label, InputText and TextBoxWidth.
            DataContext = this;
        }

        /// <summary>
        /// The default label is the same resource string used as the property name.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(ResourceStrings.GetString(-1659879685), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(ResourceStrings.GetString(-1659879685), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register(ResourceStrings.GetString(-1659879689), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The width is held as a string and converted by the binding to the TextBox's double
        /// Width. A value that cannot be parsed fails the binding rather than throwing.
        /// </summary>
        public static readonly DependencyProperty TextBoxWidthProperty = DependencyProperty.Register(ResourceStrings.GetString(-1659879801), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(ResourceStrings.GetString(-1659879766), FrameworkPropertyMetadataOptions.AffectsRender));
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            // The notification is raised only through this setter. Changes that go through
            // SetValue directly, such as a two-way binding, do not raise it.
            set
            {
                SetValue(LabelProperty, value);
                RaisePropertyChanged(ResourceStrings.GetString(-1659879685));
            }
        }

        public string InputText
        {
            get { return (string)GetValue(InputTextProperty); }
            set
            {
                SetValue(InputTextProperty, value);
                RaisePropertyChanged(ResourceStrings.GetString(-1659879689));
            }
        }

        public string TextBoxWidth
        {
            get { return (string)GetValue(TextBoxWidthProperty); }
            set
            {
                SetValue(TextBoxWidthProperty, value);
                RaisePropertyChanged(ResourceStrings.GetString(-1659879801));
            }
        }

        protected void RaisePropertyChanged(string name)
        {
            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
