/*
 * Keeps a PasswordBox's password and an attached string property in step both ways, and defines
 * two windows: a modal prompt that accepts only non-blank input, and a borderless maximized chat
 * window. The password sync runs in two directions that must not feed each other. Typing raises
 * PasswordChanged, which copies the box's text into the attached value while a private per-box
 * flag is set. Setting the attached value from outside writes it into the box with the change
 * handler detached. The chat window reveals a header row after a short hover and brings the main
 * window back when it closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Serilog;

namespace Shell
{

#nullable enable

    /// <summary>
    ///     Attached properties providing opt-in two-way binding of the password of a
    ///     <see cref="PasswordBox" />, whose <c>Password</c> is not bindable.
    /// </summary>
    internal static class PasswordBoxBehavior
    {
        /// <summary>
        ///     The bound password; changes are written into the box.
        /// </summary>
        public static readonly DependencyProperty BoundPasswordProperty = DependencyProperty.RegisterAttached(StringDecoder.GetString(1375963997), typeof(string), typeof(
                                                      PasswordBoxBehavior
                                                  ), new PropertyMetadata(
                                                  string.Empty,
                                                  new PropertyChangedCallback(
                                                      OnBoundPasswordChanged
                                                  )
                                              )
                                              );

        /// <summary>
        ///     Enables two-way password binding for the attached <see cref="PasswordBox" />.
        /// </summary>
        public static readonly DependencyProperty BindPasswordProperty = DependencyProperty.RegisterAttached(StringDecoder.GetString(1375964009), typeof(bool), typeof(
                                                      PasswordBoxBehavior
                                                  ), new PropertyMetadata(
                                                  false,
                                                  new PropertyChangedCallback(
                                                      OnBindPasswordChanged
                                                  )
                                              )
                                              );

        /// <summary>
        ///     Set while the box itself updates the bound password, so the value is not written back.
        /// </summary>
        private static readonly DependencyProperty UpdatingPasswordProperty = DependencyProperty.RegisterAttached(StringDecoder.GetString(1375963908), typeof(
                                                        bool
                                                    ), typeof(
                                                        PasswordBoxBehavior
                                                    ), new PropertyMetadata(
                                                        false
                                                    )
                                                );

        /// <summary>
        /// Holds one lazily created handler delegate shared by every box, so each += and -= below
        /// uses the same instance.
        /// </summary>
        private static class SharedHandlers
        {
            public static RoutedEventHandler?
                               PasswordChangedHandler;
        }

        /// <summary>
        /// Runs whenever the attached password's value changes, either from outside or from
        /// OnPasswordChanged below.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (!(
                    target is PasswordBox box
                ))
            {
                return;
            }

            // If BindPassword is still false, the value is not pushed into the box, and enabling
            // BindPassword later does not copy it either. So BindPassword must be set before, or
            // together with, the first real password value.
            if (!
                GetBindPassword(
                          box
                      )
               ) { return; }

            // Detaches the handler before writing into the box, so that assigning Password does
            // not raise OnPasswordChanged and echo the value back.
            box.PasswordChanged -= SharedHandlers.PasswordChangedHandler ??= new RoutedEventHandler(
                                                 OnPasswordChanged
                                             );

            string password =
                (
                    string
                )
                args.NewValue;

            // When the change came from the box itself, the flag is true and the box already holds
            // this text, so assigning it again is skipped.
            if (!
                GetUpdatingPassword(
                          box
                      )
               )
            {
                box.Password =
                    password;
            }

            // Reattaches the handler. Because it was removed just above, the box keeps exactly one
            // subscription.
            box.PasswordChanged += SharedHandlers.PasswordChangedHandler ??= new RoutedEventHandler(
                                                 OnPasswordChanged
                                             );
        }

        /// <summary>
        /// WPF calls this only when the effective value actually changes, so true to true never
        /// subscribes twice. Only false to true subscribes and only true to false unsubscribes.
        /// </summary>
        private static void OnBindPasswordChanged(
            DependencyObject target,
            DependencyPropertyChangedEventArgs args
        )
        {
            if (!(
                    target is PasswordBox box
                ))
            {
                return;
            }

            bool wasBound =
                (
                    bool
                )
                args.OldValue;

            bool isBound =
                (
                    bool
                )
                args.NewValue;

            // The old value is checked before the new one, so a box ends with at most one
            // subscription.
            if (wasBound)
            {
                box.PasswordChanged -= SharedHandlers.PasswordChangedHandler ??= new RoutedEventHandler(
                                                     OnPasswordChanged
                                                 );
            }

            if (isBound)
            {
                box.PasswordChanged += SharedHandlers.PasswordChangedHandler ??= new RoutedEventHandler(
                                                     OnPasswordChanged
                                                 );
            }
        }

        /// <summary>
        /// Copies the box's current text into the attached property when the user edits the box.
        /// </summary>
        private static void OnPasswordChanged(
            object sender,
            RoutedEventArgs args
        )
        {
            if (!(
                    sender is PasswordBox box
                ))
            {
                return;
            }


            // The flag is raised first because SetBoundPassword triggers OnBoundPasswordChanged at
            // once, and that method must see the flag to skip writing the same text back.
            SetUpdatingPassword(
                box,
                true
            );

            SetBoundPassword(
                box,
                box.Password
            );

            // Clears the flag so later outside changes to the attached value reach the box again.
            SetUpdatingPassword(
                box,
                false
            );
        }

        /// <summary>
        ///     Attaches an opt-in two-way binding on the password.
        /// </summary>
        public static void SetBindPassword(
            DependencyObject element,
            bool value
        )
        {
            element.SetValue(
                BindPasswordProperty,
                value
            );
        }

        /// <summary>
        ///     Gets whether the two-way password binding is attached.
        /// </summary>
        public static bool GetBindPassword(
            DependencyObject element
        )
        {
            return (
                bool
            )element.GetValue(
                   BindPasswordProperty
               );
        }

        /// <summary>
        ///     Gets the bound password.
        /// </summary>
        public static string GetBoundPassword(
            DependencyObject element
        )
        {
            // The cast cannot meet an unset value here, because the property's default is an empty
            // string.
            return (
                string
            )element.GetValue(
                   BoundPasswordProperty
               )!;
        }

        /// <summary>
        ///     Sets the bound password (written into the box).
        /// </summary>
        public static void SetBoundPassword(
            DependencyObject element,
            string value
        )
        {
            element.SetValue(
                BoundPasswordProperty,
                value
            );
        }

        /// <summary>
        /// The private flag that stops the echo between the two directions, stored separately on
        /// each box.
        /// </summary>
        private static bool GetUpdatingPassword(
            DependencyObject element
        )
        {
            return (
                bool
            )element.GetValue(
                   UpdatingPasswordProperty
               );
        }

        private static void SetUpdatingPassword(
            DependencyObject element,
            bool value
        )
        {
            element.SetValue(
                UpdatingPasswordProperty,
                value
            );
        }

    }

    /// <summary>
    ///     Draggable modal prompt whose OK button is enabled only while the input holds text.
    /// </summary>
    public sealed partial class InputPromptWindow :
        Window
    {
        public
        InputPromptWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user drag the window by pressing anywhere on it. Only the left button is
        /// accepted, since DragMove requires the left button to be down.
        /// </summary>
        private void OnWindowMouseDown(
            object sender,
            MouseButtonEventArgs args
        )
        {
            if (args.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Re-evaluated on every edit, so input such as "   " or an empty string keeps OK disabled.
        /// </summary>
        private void OnInputTextChanged(
            object sender,
            TextChangedEventArgs args
        )
        {
            OkButton.IsEnabled =
                !string.IsNullOrWhiteSpace(
                    InputBox.Text
                );
        }

        private void OnOkClick(
            object sender,
            RoutedEventArgs args
        )
        {
            // When the window is shown with ShowDialog, setting this also closes it, and
            // ShowDialog returns true.
            DialogResult = true;
        }
    }

    /// <summary>
    ///     Borderless maximized window hosting the chat panel; hovering the label
    ///     briefly reveals the panel's header row. Closing it shows the main window.
    /// </summary>
    internal sealed partial class SplashWindow :
        Window
    {
        /// <summary>
        /// A one-shot delay timer whose Elapsed event fires on a thread-pool thread, not the UI
        /// thread.
        /// </summary>
        private System.Timers.Timer hoverTimer;

        public
        SplashWindow()
        {
            // The timer is set up before InitializeComponent, so it already exists when the markup
            // wires the hover handlers.
            hoverTimer =
                new System.Timers.Timer(
                );

            hoverTimer.Elapsed += OnHoverTimerElapsed;

            hoverTimer.Interval = 400.0;

            // AutoReset false makes each hover start at most one reveal, 400 ms after the mouse
            // enters.
            hoverTimer.AutoReset = false;

            InitializeComponent();

            // Gives the header row a reference to this window through its Tag.
            ContentPanel.chatLog.HeaderRow.Tag = this;

            // Starts with the header row collapsed to zero height. Within this class,
            // ShowHeaderRow is the only code that makes it visible.
            ContentPanel.chatLog.HeaderRow.Height = new GridLength(
                0.0
            );

            ContentPanel.chatLog.Margin = new Thickness(
                0.0,
                0.0,
                0.0,
                0.0
            );

            ContentPanel.chatView.Margin = new Thickness(
                0.0,
                12.0,
                23.0,
                12.0
            );

            ContentPanel.splitter.Margin = new Thickness(
                23.0,
                0.0,
                23.0,
                0.0
            );

            // These are assigned after InitializeComponent, so they override any window settings
            // from markup.
            WindowStyle =
                WindowStyle.None;

            WindowStartupLocation =
                WindowStartupLocation.CenterScreen;

            WindowState =
                WindowState.Maximized;
        }

        /// <summary>
        /// The close is not cancelled. The main window's view model is refreshed before the main
        /// window is shown, so it appears with current data.
        /// </summary>
        private void OnClosing(
            object sender,
            CancelEventArgs args
        )
        {
            AppBootstrapper.MainWindow.GetViewModel()
                                         .Refresh();

            AppBootstrapper.MainWindow.Show();
        }

        private void OnHoverLabelMouseEnter(
            object sender,
            MouseEventArgs args
        )
        {
            hoverTimer.Start();
        }

        /// <summary>
        /// Leaving within 400 ms stops the pending timer, so a brief pass over the label never
        /// reveals the header.
        /// </summary>
        private void OnHoverLabelMouseLeave(
            object sender,
            MouseEventArgs args
        )
        {
            hoverTimer.Stop();
        }

        /// <summary>
        /// Marshals the layout change onto the panel's dispatcher, because the timer thread may not
        /// touch WPF elements.
        /// </summary>
        private void OnHoverTimerElapsed(
            object? sender,
            System.Timers.ElapsedEventArgs args
        )
        {
            ContentPanel.Dispatcher.Invoke(
                ShowHeaderRow
            );
        }

        /// <summary>
        /// Sets the header row to a fixed 48 pixels. Nothing in this class collapses it again after
        /// the first reveal.
        /// </summary>
        private void ShowHeaderRow()
        {
            ContentPanel.chatLog.HeaderRow.Height = new GridLength(
                48.0
            );
        }
    }
}
