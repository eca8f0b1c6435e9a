/*
 * Window that builds its XAML content and then binds everything in it to the supplied certificate
 * trust view model.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResources;

namespace Shell
{
	internal sealed partial class ContextWindow : global::System.Windows.Window
	{
		public ContextWindow(CertificateTrustViewModel viewModel)
		{
			InitializeComponent();
			base.DataContext = viewModel;
		}
	}
}
