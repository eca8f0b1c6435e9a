/*
 * A settings dialog window bound to a ProxySettingsViewModel that centers itself on screen,
 * removes its maximize button once its native handle exists, and closes on a close request.
 * ActivateAsync queues BringToFront on the window's dispatcher, which restores a hidden or
 * minimized window and brings it above other windows.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Markup;

namespace App.Shell {

   public sealed partial class ProxySettingsWindow : Window {
      internal ProxySettingsWindow(ProxySettingsViewModel viewModel) {
         InitializeComponent();
         // Makes the Window style found in resources the default style for every Window.
         FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata { DefaultValue = FindResource(typeof(Window)) });
         WindowStartupLocation = WindowStartupLocation.CenterScreen;
         // Called before DataContext is set, so the bindings see the view model after this change.
         viewModel.AddLegacyPortOptionIfSelected();
         DataContext = viewModel;
      }

      /// <summary>
      /// Returns at once; BringToFront runs later on the UI thread through the dispatcher queue.
      /// </summary>
      public void ActivateAsync() {
         Dispatcher.BeginInvoke(new Action(BringToFront));
      }

      /// <summary>
      /// SourceInitialized is the first point where the native window handle exists, which
      /// WindowHelper.RemoveMaximizeBox is given the window for.
      /// </summary>
      private void HandleSourceInitialized(object sender, EventArgs e) {
         WindowHelper.RemoveMaximizeBox((Window)sender);
      }

      private void HandleCloseRequested(object sender, EventArgs e) {
         Close();
      }

      private void BringToFront() {
         if (WindowState == WindowState.Minimized || Visibility != Visibility.Visible) {
            Show();
            WindowState = WindowState.Normal;
         }
         Activate();
         // Turning Topmost on and straight off lifts the window above others without leaving it
         // pinned on top.
         Topmost = true;
         Topmost = false;
         Focus();
      }
   }
}
