/*
 * Pairs a label with a text input and exposes the label, the input text and the box width as
 * inheritable string dependency properties. Setting its own DataContext lets its XAML bind to
 * these properties. Each CLR setter writes the dependency property and then raises PropertyChanged
 * with the same name string used at registration.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Shell {
    
    public sealed partial class LabeledTextBox : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {

        public LabeledTextBox() {
            this.InitializeComponent();
            // Without this, bindings in the control's XAML would resolve against the inherited
            // DataContext instead of the control itself.
            this.DataContext = this;
        }

        /// <summary>
        /// The default value is built from the same decoded string as the property name.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(StringDecoder.GetString(1375947177), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(StringDecoder.GetString(1375947177), FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty InputTextProperty = DependencyProperty.Register(StringDecoder.GetString(1375962093), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty TextBoxWidthProperty = DependencyProperty.Register(StringDecoder.GetString(1375962109), typeof(string), typeof(LabeledTextBox), new FrameworkPropertyMetadata(StringDecoder.GetString(1375961992), FrameworkPropertyMetadataOptions.Inherits));

        public string Label {
            get {
                return ((string)(this.GetValue(LabeledTextBox.LabelProperty)));
            }
            set {
                this.SetValue(LabelProperty, value);
                // This notification fires only through the CLR setter. A binding or style that
                // sets the dependency property directly does not go through it.
                this.OnPropertyChanged(StringDecoder.GetString(1375947177));
            }
        }

        public string InputText {
            get {
                return ((string)(this.GetValue(LabeledTextBox.InputTextProperty)));
            }
            set {
                this.SetValue(InputTextProperty, value);
                this.OnPropertyChanged(StringDecoder.GetString(1375962093));
            }
        }

        public string TextBoxWidth {
            get {
                return ((string)(this.GetValue(LabeledTextBox.TextBoxWidthProperty)));
            }
            set {
                this.SetValue(TextBoxWidthProperty, value);
                this.OnPropertyChanged(StringDecoder.GetString(1375962109));
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void OnPropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
