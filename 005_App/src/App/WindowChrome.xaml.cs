/*
 * A custom title bar control. It exposes bindable minimize, maximize and close commands plus a
 * flag that shows or hides the close button. Button clicks raise three events whose handlers are
 * added and removed through lock-free compare-and-swap loops. Mouse handlers on the bar do two
 * jobs: a double-click toggles the hosting window between maximized and normal and swaps the
 * toggle icon, while a single press drags the window. The restoreOnDrag flag is shared by the
 * down, move and up handlers. When the press lands on a maximized window, the window is restored
 * under the cursor on the first move.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App
{
    internal sealed partial class WindowChrome : UserControl
    {
        /// <summary>
        /// The command properties have no default value and no change callback.
        /// </summary>
        public static readonly DependencyProperty MinimizeCommandProperty = DependencyProperty.Register(StringTable.px(103085360), typeof(ICommand), typeof(WindowChrome), new UIPropertyMetadata((PropertyChangedCallback?)null));

        public static readonly DependencyProperty MaximizeCommandProperty = DependencyProperty.Register(StringTable.px(103085386), typeof(ICommand), typeof(WindowChrome), new UIPropertyMetadata((PropertyChangedCallback?)null));

        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(StringTable.px(103085412), typeof(ICommand), typeof(WindowChrome), new UIPropertyMetadata((PropertyChangedCallback?)null));

        public static readonly DependencyProperty CloseCommandParameterProperty = DependencyProperty.Register(StringTable.px(103085425), typeof(object), typeof(WindowChrome), new UIPropertyMetadata((PropertyChangedCallback?)null));

        /// <summary>
        /// Defaults to true, so the close button shows unless a binding turns it off.
        /// </summary>
        public static readonly DependencyProperty CloseButtonVisibleProperty = DependencyProperty.Register(StringTable.px(103085461), typeof(bool), typeof(WindowChrome), new UIPropertyMetadata(true));

        /// <summary>
        /// Plain delegate fields rather than events. Subscribers go through the Add and Remove
        /// methods, and the click handlers invoke the fields.
        /// </summary>
        private EventHandler? minimizeRequested;

        private EventHandler? maximizeRequested;

        private EventHandler? closeRequested;

        /// <summary>
        /// Stays null until the first title-bar press, then is fixed. Later changes to
        /// MaximizeCommand or the window style are not picked up.
        /// </summary>
        private bool? canMaximize;

        /// <summary>
        /// Set by a press on a maximized window. It is cleared by the next mouse move or by the
        /// release.
        /// </summary>
        private bool restoreOnDrag;

        public WindowChrome()
        {
            InitializeComponent();
        }

        public ICommand? MinimizeCommand
        {
            get
            {
                return (ICommand?)GetValue(MinimizeCommandProperty);
            }
            set
            {
                SetValue(MinimizeCommandProperty, value);
            }
        }

        public ICommand? MaximizeCommand
        {
            get
            {
                return (ICommand?)GetValue(MaximizeCommandProperty);
            }
            set
            {
                SetValue(MaximizeCommandProperty, value);
            }
        }

        public ICommand? CloseCommand
        {
            get
            {
                return (ICommand?)GetValue(CloseCommandProperty);
            }
            set
            {
                SetValue(CloseCommandProperty, value);
            }
        }

        public object CloseCommandParameter
        {
            get
            {
                return GetValue(CloseCommandParameterProperty);
            }
            set
            {
                SetValue(CloseCommandParameterProperty, value);
            }
        }

        public bool CloseButtonVisible
        {
            get
            {
                return (bool)GetValue(CloseButtonVisibleProperty);
            }
            set
            {
                SetValue(CloseButtonVisibleProperty, value);
            }
        }

        /// <summary>
        /// Reads the field, combines in the handler, and swaps only if the field still holds what
        /// was read. Example: the loop reads A, another thread stores A+B, and CompareExchange
        /// returns A+B, which differs from A. The loop then retries by combining the handler with
        /// A+B.
        /// </summary>
        public void AddMinimizeRequested(EventHandler handler)
        {
            EventHandler? current = minimizeRequested;
            EventHandler? seen;
            do
            {
                seen = current;
                EventHandler? updated = (EventHandler?)Delegate.Combine(seen, handler);
                current = Interlocked.CompareExchange(ref minimizeRequested, updated, seen);
            }
            while (current != seen);
        }

        /// <summary>
        /// Same retry loop, using Delegate.Remove. A handler that is not present leaves the list
        /// unchanged, and removing the last one leaves null.
        /// </summary>
        public void RemoveMinimizeRequested(EventHandler handler)
        {
            EventHandler? current = minimizeRequested;
            EventHandler? seen;
            do
            {
                seen = current;
                EventHandler? updated = (EventHandler?)Delegate.Remove(seen, handler);
                current = Interlocked.CompareExchange(ref minimizeRequested, updated, seen);
            }
            while (current != seen);
        }

        /// <summary>
        /// Same compare-and-swap add as the minimize event, on the maximize delegate.
        /// </summary>
        public void AddMaximizeRequested(EventHandler handler)
        {
            EventHandler? current = maximizeRequested;
            EventHandler? seen;
            do
            {
                seen = current;
                EventHandler? updated = (EventHandler?)Delegate.Combine(seen, handler);
                current = Interlocked.CompareExchange(ref maximizeRequested, updated, seen);
            }
            while (current != seen);
        }

        /// <summary>
        /// Same compare-and-swap remove, on the maximize delegate.
        /// </summary>
        public void RemoveMaximizeRequested(EventHandler handler)
        {
            EventHandler? current = maximizeRequested;
            EventHandler? seen;
            do
            {
                seen = current;
                EventHandler? updated = (EventHandler?)Delegate.Remove(seen, handler);
                current = Interlocked.CompareExchange(ref maximizeRequested, updated, seen);
            }
            while (current != seen);
        }

        /// <summary>
        /// Same compare-and-swap add, on the close delegate.
        /// </summary>
        public void AddCloseRequested(EventHandler handler)
        {
            EventHandler? current = closeRequested;
            EventHandler? seen;
            do
            {
                seen = current;
                EventHandler? updated = (EventHandler?)Delegate.Combine(seen, handler);
                current = Interlocked.CompareExchange(ref closeRequested, updated, seen);
            }
            while (current != seen);
        }

        /// <summary>
        /// Same compare-and-swap remove, on the close delegate.
        /// </summary>
        public void RemoveCloseRequested(EventHandler handler)
        {
            EventHandler? current = closeRequested;
            EventHandler? seen;
            do
            {
                seen = current;
                EventHandler? updated = (EventHandler?)Delegate.Remove(seen, handler);
                current = Interlocked.CompareExchange(ref closeRequested, updated, seen);
            }
            while (current != seen);
        }

        private void OnTitleBarMouseDown(object? sender, MouseButtonEventArgs e)
        {
            Window? window = Window.GetWindow(this);
            if (!canMaximize.HasValue)
            {
                // Maximizing is allowed only when a MaximizeCommand is bound and
                // WindowStateChecker.HasMaximizeBox returns true. The command itself is never
                // executed here, because the window state is changed directly.
                canMaximize = MaximizeCommand != null && WindowStateChecker.HasMaximizeBox(window);
            }
            // On a double-click the handler returns before any dragging, even when maximizing is
            // not allowed.
            if (e.ClickCount == 2)
            {
                if (!canMaximize.Value)
                {
                    return;
                }
                // Toggles the window state and sets the icon from a relative resource URI that
                // matches the new state.
                if (window!.WindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                    toggleIcon.Source = new BitmapImage(new Uri(StringTable.px(103085484), UriKind.Relative));
                    return;
                }
                window.WindowState = WindowState.Maximized;
                toggleIcon.Source = new BitmapImage(new Uri(StringTable.px(103085540), UriKind.Relative));
                return;
            }
            // DragMove blocks until the button is released, so a maximized window is left to the
            // mouse-move handler, which restores it before dragging.
            restoreOnDrag = window!.WindowState == WindowState.Maximized;
            if (!restoreOnDrag)
            {
                window.DragMove();
            }
        }

        private void OnTitleBarMouseMove(object? sender, MouseEventArgs e)
        {
            if (restoreOnDrag)
            {
                // Cleared first, so only the first move after the press restores the window.
                restoreOnDrag = false;
                Point point = PointToScreen(e.MouseDevice.GetPosition(this));
                Window? window = Window.GetWindow(this);
                // Centres the restored width on the cursor. Example: with the cursor at x=800 and
                // a restore width of 600, Left becomes 500. Setting Top to the cursor's y puts the
                // cursor on the window's top edge.
                window!.Left = point.X - window.RestoreBounds.Width * 0.5;
                window.Top = point.Y;
                window.WindowState = WindowState.Normal;
                // Called while the button is still held, which DragMove needs in order to start
                // the drag.
                window.DragMove();
            }
        }

        private void OnTitleBarMouseUp(object? sender, MouseButtonEventArgs e)
        {
            // A release without a move cancels the pending restore, so a plain click leaves a
            // maximized window maximized.
            restoreOnDrag = false;
        }

        /// <summary>
        /// Raises the event rather than executing MinimizeCommand. The null-conditional call does
        /// nothing when there are no subscribers.
        /// </summary>
        private void OnMinimizeClick(object sender, RoutedEventArgs e)
        {
            minimizeRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnMaximizeClick(object sender, RoutedEventArgs e)
        {
            maximizeRequested?.Invoke(this, EventArgs.Empty);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            closeRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
