/*
 * A custom title bar control that lets the user drag its window, double-click to maximize or
 * restore it, and drag a maximized window out to its normal size. Its minimize, maximize and close
 * buttons do not act on the window themselves; they raise handler lists that the host subscribes
 * to. Those lists are updated with lock-free compare-and-swap loops. The isMaximizable and
 * restoreOnDrag fields are shared between the mouse handlers and hold state from one mouse event
 * to the next.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Markup;

namespace App.Shell {
   internal sealed partial class WindowToolbar : UserControl {
      private EventHandler minimizeHandlers;
      private EventHandler maximizeHandlers;
      private EventHandler closeRequested;
      /// <summary>
      /// Null means not yet decided; the first left press on the title bar asks WindowHelper.HasMaximizeBox
      /// and caches the answer for the control's lifetime.
      /// </summary>
      private bool? isMaximizable;
      /// <summary>
      /// Set when a press lands on a maximized window; the next mouse move then restores the window
      /// and starts the drag.
      /// </summary>
      private bool restoreOnDrag;

      public WindowToolbar() {
         InitializeComponent();

         // Initial value
         Loaded += delegate {
            if (MaximizeCommand == null) {
               isMaximizable = false;
            }
         };
      }

      public static readonly DependencyProperty MinimizeCommandProperty = DependencyProperty.Register("MinimizeCommand", typeof(ICommand), typeof(WindowToolbar), new UIPropertyMetadata(null));

      public static readonly DependencyProperty MaximizeCommandProperty = DependencyProperty.Register("MaximizeCommand", typeof(ICommand), typeof(WindowToolbar), new UIPropertyMetadata(null));

      public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register("CloseCommand", typeof(ICommand), typeof(WindowToolbar), new UIPropertyMetadata(null));

      public static readonly DependencyProperty CloseCommandParameterProperty = DependencyProperty.Register("CloseCommandParameter", typeof(object), typeof(WindowToolbar), new UIPropertyMetadata(null));

      public static readonly DependencyProperty CloseButtonVisibleProperty = DependencyProperty.Register("CloseButtonVisible", typeof(bool), typeof(WindowToolbar), new UIPropertyMetadata(true));

      public ICommand MinimizeCommand {
         get { return (ICommand)GetValue(MinimizeCommandProperty); }
         set { SetValue(MinimizeCommandProperty, value); }
      }

      public ICommand MaximizeCommand {
         get { return (ICommand)GetValue(MaximizeCommandProperty); }
         set { SetValue(MaximizeCommandProperty, value); }
      }

      public ICommand CloseCommand {
         get { return (ICommand)GetValue(CloseCommandProperty); }
         set { SetValue(CloseCommandProperty, value); }
      }

      public object CloseCommandParameter {
         get { return GetValue(CloseCommandParameterProperty); }
         set { SetValue(CloseCommandParameterProperty, value); }
      }

      public bool CloseButtonVisible {
         get { return (bool)GetValue(CloseButtonVisibleProperty); }
         set { SetValue(CloseButtonVisibleProperty, value); }
      }

      public void AddMinimizeHandler(EventHandler handler) {
         // Reads the current list, builds a combined copy, and stores it only if the field still
         // holds the list that was read; otherwise it retries, so two concurrent subscribers
         // cannot lose each other's handler. The other add and remove accessors follow the same
         // loop.
         EventHandler original; EventHandler combined; do { original = minimizeHandlers; combined = (EventHandler)Delegate.Combine(original, handler); } while (Interlocked.CompareExchange(ref minimizeHandlers, combined, original) != original);
      }

      public void RemoveMinimizeHandler(EventHandler handler) {
         EventHandler original; EventHandler combined; do { original = minimizeHandlers; combined = (EventHandler)Delegate.Remove(original, handler); } while (Interlocked.CompareExchange(ref minimizeHandlers, combined, original) != original);
      }

      public void AddMaximizeHandler(EventHandler handler) {
         EventHandler original; EventHandler combined; do { original = maximizeHandlers; combined = (EventHandler)Delegate.Combine(original, handler); } while (Interlocked.CompareExchange(ref maximizeHandlers, combined, original) != original);
      }

      public void RemoveMaximizeHandler(EventHandler handler) {
         EventHandler original; EventHandler combined; do { original = maximizeHandlers; combined = (EventHandler)Delegate.Remove(original, handler); } while (Interlocked.CompareExchange(ref maximizeHandlers, combined, original) != original);
      }

      public event EventHandler CloseRequested {
         add { EventHandler original; EventHandler combined; do { original = closeRequested; combined = (EventHandler)Delegate.Combine(original, value); } while (Interlocked.CompareExchange(ref closeRequested, combined, original) != original); }
         remove { EventHandler original; EventHandler combined; do { original = closeRequested; combined = (EventHandler)Delegate.Remove(original, value); } while (Interlocked.CompareExchange(ref closeRequested, combined, original) != original); }
      }

      private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
         var win = Window.GetWindow(this);

         if (isMaximizable == null) {
            isMaximizable = WindowHelper.HasMaximizeBox(win);
         }

         // A second click within the system double-click time toggles the maximized state and
         // swaps the maximize button's image to match.
         if (2 == e.ClickCount) {
            if (!isMaximizable.Value) {
               return;
            }
            if (win.WindowState == WindowState.Maximized) {
               win.WindowState = WindowState.Normal;
               maximizeIcon.Source = new BitmapImage(new Uri(StringTable.ans(-657400961), UriKind.Relative));
            } else {
               win.WindowState = WindowState.Maximized;
               maximizeIcon.Source = new BitmapImage(new Uri(StringTable.ans(-657401033), UriKind.Relative));
            }
         } else {
            // A maximized window is not dragged on press; the restore waits for a move, so a plain
            // click leaves it maximized.
            restoreOnDrag = win.WindowState == WindowState.Maximized;
            if (!restoreOnDrag) {
               // DragMove is started while the left button is down, as it must be, and the drag
               // lasts until the button is released.
               win.DragMove();
            }
         }
      }

      private void OnTitleBarMouseMove(object sender, MouseEventArgs e) {
         if (restoreOnDrag) {
            restoreOnDrag = false;
            var point = PointToScreen(e.MouseDevice.GetPosition(this));
            var win = Window.GetWindow(this);

            // Centers the restored width under the cursor: with the cursor at screen X 800 and a
            // restore width of 600, Left becomes 500 and Top is the cursor's Y.
            win.Left = point.X - win.RestoreBounds.Width * 0.5;
            win.Top = point.Y;
            win.WindowState = WindowState.Normal;
            win.DragMove();
         }
      }

      private void OnTitleBarMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
         // Clears a pending restore, so a press and release with no movement never un-maximizes
         // the window.
         restoreOnDrag = false;
      }

      private void OnMinimizeClick(object sender, RoutedEventArgs e) {
         // Buttons only raise the subscribed handlers; with none subscribed, a click does nothing.
         if (minimizeHandlers != null) minimizeHandlers(this, EventArgs.Empty);
      }

      private void OnMaximizeClick(object sender, RoutedEventArgs e) {
         if (maximizeHandlers != null) maximizeHandlers(this, EventArgs.Empty);
      }

      private void OnCloseClick(object sender, RoutedEventArgs e) {
         if (closeRequested != null) closeRequested(this, EventArgs.Empty);
      }
   }
}
