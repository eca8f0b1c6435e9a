/*
 * User control that acts as its own data context and exposes two string dependency properties,
 * two-way by default, for its XAML to bind to. The CLR setters also raise PropertyChanged with the
 * registered property name. Bindings write through the dependency property directly and skip the
 * wrapper, so those writes raise no PropertyChanged event.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Shell
{
	public sealed partial class Unit : global::System.Windows.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged
	{
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(StringDecoder.GetString(1375947177), typeof(string), typeof(Unit), new FrameworkPropertyMetadata(StringDecoder.GetString(1375947177), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register(StringDecoder.GetString(1375947197), typeof(string), typeof(Unit), new FrameworkPropertyMetadata(StringDecoder.GetString(1375946827), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public Unit()
		{
			InitializeComponent();
			// Bindings inside the control's XAML resolve against this instance rather than an
			// inherited data context.
			base.DataContext = this;
		}

		public string Label
		{
			get
			{
				return (string)GetValue(LabelProperty);
			}
			set
			{
				SetValue(LabelProperty, value);
				RaisePropertyChanged(StringDecoder.GetString(1375947177));
			}
		}

		public string DisplayText
		{
			get
			{
				return (string)GetValue(DisplayTextProperty);
			}
			set
			{
				SetValue(DisplayTextProperty, value);
				RaisePropertyChanged(StringDecoder.GetString(1375947197));
			}
		}

		public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	}
}
