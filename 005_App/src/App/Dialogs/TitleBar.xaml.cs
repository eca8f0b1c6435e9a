/*
 * Provides a custom title bar that drags, maximizes and restores its host window with the mouse
 * and raises minimize, maximize and close notifications from its buttons. Commands and the
 * close-button flag are dependency properties so XAML can bind them. Button clicks go to listeners
 * held in private delegate fields, which are added and removed with lock-free compare-and-swap
 * loops. The mouse handlers share two fields: a cached maximizable flag, and a pending-restore
 * flag that is set on press, consumed on move and cleared on release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App.Dialogs
{
    /// <summary>
    /// Interaction logic for TitleBar.xaml
    /// </summary>
    internal sealed partial class TitleBar : UserControl
    {
        /// <summary>
        /// Registered with a null default, so an unbound command reads as null; a null
        /// MaximizeCommand also turns off double-click maximizing.
        /// </summary>
        public static readonly DependencyProperty MinimizeCommandProperty =
            DependencyProperty.Register("MinimizeCommand", typeof(ICommand), typeof(TitleBar), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MaximizeCommandProperty =
             DependencyProperty.Register("MaximizeCommand", typeof(ICommand), typeof(TitleBar), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CloseCommandProperty =
               DependencyProperty.Register("CloseCommand", typeof(ICommand), typeof(TitleBar), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CloseCommandParameterProperty =
              DependencyProperty.Register("CloseCommandParameter", typeof(object), typeof(TitleBar), new UIPropertyMetadata());

        /// <summary>
        /// Defaults to true when nothing sets or binds it.
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibleProperty =
             DependencyProperty.Register("CloseButtonVisible", typeof(bool), typeof(TitleBar), new UIPropertyMetadata(true));

        private EventHandler m_MaximizeButtonClicked;
        private EventHandler m_MinimizeButtonClicked;
        private EventHandler m_CloseButtonClicked;

        /// <summary>
        /// Null until the first left press. From then on it caches whether a double-click may
        /// maximize, so later changes to MaximizeCommand or to the window's maximize box are not
        /// seen.
        /// </summary>
        private bool? m_isMaximizable;
        /// <summary>
        /// Set when a press lands on a maximized window; it means the next mouse move should
        /// restore the window and drag it.
        /// </summary>
        private bool m_shouldMoveWindowByMouse = false;

        public ICommand MinimizeCommand
        {
            get { return (ICommand)GetValue(MinimizeCommandProperty); }
            set { SetValue(MinimizeCommandProperty, value); }
        }
        public ICommand MaximizeCommand
        {
            get { return (ICommand)GetValue(MaximizeCommandProperty); }
            set { SetValue(MaximizeCommandProperty, value); }
        }
        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }
        public object CloseCommandParameter
        {
            get { return GetValue(CloseCommandParameterProperty); }
            set { SetValue(CloseCommandParameterProperty, value); }
        }
        public bool CloseButtonVisible
        {
            get { return (bool)GetValue(CloseButtonVisibleProperty); }
            set { SetValue(CloseButtonVisibleProperty, value); }
        }

        public TitleBar()
        {
            this.InitializeComponent();
        }
        #region internal event handling
        /// <summary>
        /// Adds a listener without a lock. The loop reads the current delegate, combines the
        /// listener into it and swaps the result in only if the field still holds the value read.
        /// If another thread changed the field in between, CompareExchange returns that newer
        /// value, which differs from oldValue, and the loop retries from it. Combining with a null
        /// field yields just the listener.
        /// </summary>
        public void AddMaximizeRequested(EventHandler listener)
        {
            EventHandler oldValue;
            EventHandler newValue = m_MaximizeButtonClicked;
            do
            {
                oldValue = newValue;
                EventHandler combinedValue = (EventHandler)System.Delegate.Combine(oldValue, listener);
                newValue = System.Threading.Interlocked.CompareExchange(ref m_MaximizeButtonClicked, combinedValue, oldValue);
            }
            while ((object)newValue != (object)oldValue);
        }
        /// <summary>
        /// Uses the same retry loop as the add method but with Delegate.Remove. Removing a listener
        /// that was never added leaves the delegate unchanged, and removing the last one sets the
        /// field to null.
        /// </summary>
        public void RemoveMaximizeRequested(EventHandler listener)
        {
            EventHandler oldValue;
            EventHandler newValue = m_MaximizeButtonClicked;
            do
            {
                oldValue = newValue;
                EventHandler removedValue = (EventHandler)System.Delegate.Remove(oldValue, listener);
                newValue = System.Threading.Interlocked.CompareExchange(ref m_MaximizeButtonClicked, removedValue, oldValue);
            }
            while ((object)newValue != (object)oldValue);
        }

        /// <summary>
        /// Uses the same compare-and-swap pattern, here for the minimize listeners.
        /// </summary>
        public void AddMinimizeRequested(EventHandler listener)
        {
            EventHandler oldValue;
            EventHandler newValue = m_MinimizeButtonClicked;
            do
            {
                oldValue = newValue;
                EventHandler combinedValue = (EventHandler)System.Delegate.Combine(oldValue, listener);
                newValue = System.Threading.Interlocked.CompareExchange(ref m_MinimizeButtonClicked, combinedValue, oldValue);
            }
            while ((object)newValue != (object)oldValue);
        }
        public void RemoveMinimizeRequested(EventHandler listener)
        {
            EventHandler oldValue;
            EventHandler newValue = m_MinimizeButtonClicked;
            do
            {
                oldValue = newValue;
                EventHandler removedValue = (EventHandler)System.Delegate.Remove(oldValue, listener);
                newValue = System.Threading.Interlocked.CompareExchange(ref m_MinimizeButtonClicked, removedValue, oldValue);
            }
            while ((object)newValue != (object)oldValue);
        }

        /// <summary>
        /// Uses the same compare-and-swap pattern, here for the close listeners.
        /// </summary>
        public void AddCloseRequested(EventHandler listener)
        {
            EventHandler oldValue;
            EventHandler newValue = m_CloseButtonClicked;
            do
            {
                oldValue = newValue;
                EventHandler combinedValue = (EventHandler)System.Delegate.Combine(oldValue, listener);
                newValue = System.Threading.Interlocked.CompareExchange(ref m_CloseButtonClicked, combinedValue, oldValue);
            }
            while ((object)newValue != (object)oldValue);
        }
        public void RemoveCloseRequested(EventHandler listener)
        {
            EventHandler oldValue;
            EventHandler newValue = m_CloseButtonClicked;
            do
            {
                oldValue = newValue;
                EventHandler removedValue = (EventHandler)System.Delegate.Remove(oldValue, listener);
                newValue = System.Threading.Interlocked.CompareExchange(ref m_CloseButtonClicked, removedValue, oldValue);
            }
            while ((object)newValue != (object)oldValue);
        }
        #endregion

        /// <summary>
        /// A double-click switches between maximized and normal and swaps the maximize icon, but
        /// only when the cached maximizable flag is true. A single press on a normal window starts
        /// DragMove at once. On a maximized window it only sets the pending flag, so the restore
        /// waits until the mouse actually moves.
        /// </summary>
        private void titlebar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var thiswindow = Window.GetWindow(this);

            // Computed on the first press, when the host window is looked up, and reused on every
            // later press.
            if (m_isMaximizable.HasValue == false)
                m_isMaximizable = MaximizeCommand != null && WindowHelper.HasMaximizeBox(thiswindow);

            if (e.ClickCount == 2)
            {
                if (m_isMaximizable.Value == false)
                    return;
                if (thiswindow.WindowState == WindowState.Maximized)
                {
                    thiswindow.WindowState = WindowState.Normal;
                    // The icon path is a relative URI read from the resource strings.
                    maximizeIcon.Source = new BitmapImage(new System.Uri(ResourceStrings.GetString(-1659882873), System.UriKind.Relative));
                }
                else
                {
                    thiswindow.WindowState = WindowState.Maximized;
                    maximizeIcon.Source = new BitmapImage(new System.Uri(ResourceStrings.GetString(-1659882929), System.UriKind.Relative));
                }
            }
            else
            {
                // The pending flag is set from the window state on every single press, so a stale
                // value from an earlier press is overwritten.
                m_shouldMoveWindowByMouse = thiswindow.WindowState == WindowState.Maximized;
                if (!m_shouldMoveWindowByMouse)
                    thiswindow.DragMove();
            }
        }

        /// <summary>
        /// Restores a maximized window under the cursor. Left is set so the restored width is
        /// centred on the pointer: for a pointer X of 1000 and a restored width of 800, Left is
        /// 600. Top is set to the pointer's Y. The flag is cleared first, so later moves in the
        /// same drag do nothing here.
        /// </summary>
        private void titlebar_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_shouldMoveWindowByMouse)
            {
                m_shouldMoveWindowByMouse = false;
                // The position relative to the title bar is converted to screen coordinates
                // because Left and Top are screen values.
                System.Windows.Point mouse = this.PointToScreen(e.MouseDevice.GetPosition(this));
                Window wind = Window.GetWindow(this);
                wind.Left = mouse.X - (wind.RestoreBounds.Width * 0.5);
                wind.Top = mouse.Y;
                // The state becomes Normal only after Left and Top are set, and DragMove then
                // continues the drag with the button still held.
                wind.WindowState = WindowState.Normal;
                wind.DragMove();
            }
        }
        /// <summary>
        /// Clears the pending flag, so pressing and releasing on a maximized title bar without
        /// moving leaves the window maximized.
        /// </summary>
        private void titlebar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            m_shouldMoveWindowByMouse = false;
        }

        /// <summary>
        /// With no listener the click does nothing; otherwise every listener receives this control
        /// as sender and EventArgs.Empty.
        /// </summary>
        private void btminimize_click(object sender, RoutedEventArgs e)
        {
            if (m_MinimizeButtonClicked == null)
                return;
            m_MinimizeButtonClicked(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Raises the maximize notification in the same way; the window state itself is changed
        /// only by the listeners.
        /// </summary>
        private void btmaximizerestore_click(object sender, RoutedEventArgs e)
        {
            if (m_MaximizeButtonClicked == null)
                return;
            m_MaximizeButtonClicked(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Raises the close notification in the same way; nothing here closes the window directly.
        /// </summary>
        private void btclose_click(object sender, RoutedEventArgs e)
        {
            if (m_CloseButtonClicked == null)
                return;
            m_CloseButtonClicked(this, System.EventArgs.Empty);
        }
    }
}
