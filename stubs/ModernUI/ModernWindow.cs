// Stand-in for FirstFloor.ModernUI.Windows.Controls.ModernWindow (ModernUI.WPF is not served): a
// window with a row of menu links and a frame showing the page at ContentSource.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
        private readonly Frame frame = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };
        private readonly ItemsControl menu = new ItemsControl();

        public ModernWindow()
        {
            menu.ItemsSource = MenuLinks;
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            menu.ItemsPanel = new ItemsPanelTemplate(row);
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding(nameof(Link.DisplayName)));
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(4));
            button.AddHandler(Button.ClickEvent, new RoutedEventHandler((s, e) => ContentSource = ((Link)((Button)s).DataContext).Source));
            menu.ItemTemplate = new DataTemplate { VisualTree = button };
            var panel = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            panel.Children.Add(menu);
            panel.Children.Add(frame);
            Content = panel;
        }

        public LinkCollection MenuLinks { get; } = new LinkCollection();

        public Uri ContentSource
        {
            get => frame.Source;
            set => frame.Source = value;
        }
    }
}
