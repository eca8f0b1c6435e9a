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
    ///     Title strip that drags, docks and maximizes its host window, toggles an
    ///     overlay and launches the settings applet.
    /// </summary>
    internal sealed partial class SettingsLauncherControl :
        UserControl
    {
        private bool isDragging;

        private WindowSnapper    snapper = null!;

        public event EventHandler? SettingsRequested;

        public
        SettingsLauncherControl()
        {
            InitializeComponent();

            // The overlay and its toggle start out hidden; nothing shown here makes the toggle
            // button visible again.
            OverlayToggleButton.Visibility = Visibility.Collapsed;

            Overlay.Visibility = Visibility.Collapsed;

            Loaded +=
                (
                    sender,
                    args
                ) =>
                {
                    // The host window only exists once the control is loaded, so the snapper is
                    // created here. Handlers that use snapper before Loaded would find it null.
                    snapper =
                        new WindowSnapper(
                            Window
                                        .GetWindow(
                                            this
                                        )
                           );

                    UpdateDockIcon();
                };
        }

        private void OnDragAreaMouseLeftButtonDown(
            object sender,
            MouseButtonEventArgs args
        )
        {
            // A single press does nothing here; dragging is started from the mouse-move handler.
            // Only a double click toggles docking.
            if (args.ClickCount != 2)
            {
                return;
            }

            snapper.ToggleDock();

            UpdateDockIcon();
        }

        private void OnDragAreaMouseMove(
            object sender,
            MouseEventArgs args
        )
        {
            // isDragging makes the drag start only once per press. Because DragMove blocks until
            // the button is released, the released branch below is reached on a later move event.
            if (args.LeftButton == MouseButtonState.Pressed && !isDragging)
            {
                isDragging = true;

                // A docked window is first undocked at the cursor position so the drag moves a
                // normal window rather than the docked one.
                if (snapper.IsDocked())
                {
                    snapper.DockAtPoint(
                        System.Windows.Forms.Cursor
                               .Position
                    );

                    UpdateDockIcon();
                }

                Window
                    .GetWindow(
                        this
                    )
                    .DragMove();
            }
            else if (args.LeftButton == MouseButtonState.Released && isDragging)
            {
                // Screen coordinates from Windows Forms are used so Screen.FromPoint can choose
                // the monitor the cursor is on.
                var pos =
                    System.Windows.Forms.Cursor
                          .Position;

                var sc =
                    System.Windows.Forms.Screen.FromPoint(
                        pos
                    );

                // Releasing with the cursor exactly on the top edge of a screen docks the window
                // to that screen; anywhere else it stays where it was dropped.
                if (pos.Y == sc.Bounds.Top)
                {
                    snapper.DockToScreen(
                        sc
                    );

                    UpdateDockIcon();
                }

                isDragging = false;
            }
        }

        private void OnSettingsClick(
            object sender,
            RoutedEventArgs args
        )
        {
            Marker result = new ProtocolLauncher().CreateRequest();

            // Any result other than SecondMarker is treated as a failed launch: its type name is
            // logged and an error box is shown.
            if (!(result is Marker.SecondMarker))
            {
                Log.Logger.Error(
                    StringDecoder.GetString(1375946134),
                    result.GetType().Name
                );

                MessageBoxHelper.ShowMessageWithButtons(
                    string.Format(
                        LocalizationResources.LocalizationResources_Global.FailedToLaunch,
                        LocalizationResources.LocalizationResources_Global.SettingsAppletName
                    ),
                    LocalizationResources.LocalizationResources_Global.Error,
                    MessageKind.Error,
                    false,
                    string.Empty
                );
            }
        }

        private void OnOverlayToggleClick(
            object sender,
            RoutedEventArgs args
        )
        {
            Overlay.Visibility =
                Overlay.Visibility == Visibility.Visible
                    ? Visibility.Collapsed
                    : Visibility.Visible;
        }

        private void OnMaximizeClick(
            object sender,
            RoutedEventArgs args
        )
        {
            snapper.Maximize();
        }

        private void OnDockToggleClick(
            object sender,
            RoutedEventArgs args
        )
        {
            snapper.ToggleDock();

            UpdateDockIcon();
        }

        private void OnSettingsRequestedClick(
            object sender,
            RoutedEventArgs args
        )
        {
            SettingsRequested?.Invoke(
                this,
                EventArgs.Empty
            );
        }

        private void UpdateDockIcon()
        {
            // The icon reflects the current dock state, so it must be refreshed after every call
            // that can change it.
            string iconUri =
                snapper.IsDocked()
                    ? StringDecoder.GetString(1375945750)
                    : StringDecoder.GetString(1375945799);

            StatusIcon.Source =
                new BitmapImage(
                    new Uri(
                        iconUri
                    )
                );
        }
    }
}
