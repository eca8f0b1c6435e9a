/*
 * A user control that pairs a label with a text input. It exposes the label, the entered text and
 * the input width as dependency properties that bind two-way by default. Setting DataContext to
 * the control itself lets its own XAML bind straight to these properties. The CLR setters also
 * raise PropertyChanged, but a binding that writes the dependency property directly skips those
 * setters.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    public sealed partial class LabeledTextBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The default label is the same string that is registered as the property's name.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(StringTable.px(103086472), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(StringTable.px(103086472), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register(StringTable.px(103086492), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The width is typed as a string rather than a double, with its default taken from
        /// StringTable.
        /// </summary>
        public static readonly DependencyProperty TextBoxWidthProperty = DependencyProperty.Register(StringTable.px(103086508), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(StringTable.px(103086521), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public LabeledTextBox()
        {
            InitializeComponent();
            // Because of this, any binding on this element without an explicit source resolves
            // against the control, not against an inherited DataContext.
            DataContext = this;
        }

        public string? Label
        {
            get
            {
                return (string?)GetValue(LabelProperty);
            }
            set
            {
                SetValue(LabelProperty, value);
                RaisePropertyChanged(StringTable.px(103086472));
            }
        }

        public string? InputText
        {
            get
            {
                return (string?)GetValue(InputTextProperty);
            }
            set
            {
                SetValue(InputTextProperty, value);
                RaisePropertyChanged(StringTable.px(103086492));
            }
        }

        public string TextBoxWidth
        {
            get
            {
                return (string)GetValue(TextBoxWidthProperty);
            }
            set
            {
                SetValue(TextBoxWidthProperty, value);
                RaisePropertyChanged(StringTable.px(103086508));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Null-safe, so nothing happens when no listener is attached. It is called after SetValue,
        /// so listeners read the new value.
        /// </summary>
        protected void RaisePropertyChanged(string? propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
