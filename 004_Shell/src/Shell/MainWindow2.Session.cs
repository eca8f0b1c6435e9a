using System.Linq;
using System.Windows.Controls;

namespace Shell
{
    internal sealed partial class MainWindow2
    {
        /// <summary>The view model the window shows (its DataContext).</summary>
        public DeviceConnectionViewModel GetViewModel() => (DeviceConnectionViewModel)DataContext;

        /// <summary>
        /// The device's panels show the connected session: each tab gets its view (or its view
        /// model) for this session, the toolbar its audio call. The session's constructor calls this,
        /// before the connection flow gives the session its feature window (the screen's display):
        /// the views are made after that, once the flow has returned to the dispatcher.
        /// </summary>
        public void OnDeviceConnected(RemoteDeviceSession session)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // The old views go with their session; the panel ShowConnectedPage selects (before
                // or after this) is selected anew with the new views.
                var panel = Panels.SelectedIndex;
                Panels.SelectedIndex = -1;
                var remoteChatPanel = new RemoteChatPanel(session);
                DeviceInfoPanel.Content = new SystemInfoView(session);
                RemoteDesktopPanel.Content = remoteChatPanel;
                FilesPanel.Content = new DeviceListView(session);
                ProcessesPanel.Content = new ProcessListView(session);
                VpnView.DataContext = new VpnViewModel(session, new ConnectionQualityModel(session));
                UsbView.DataContext = new RemoteUsbViewModel(session, new DeviceViewModel(session.DeviceInfo, session.ServerProtocol));
                SerialView.DataContext = new SerialPortConnection(session);
                // The sub-devices are known once the session is made (the device's parameters from the
                // management API); a service the start named (--proSessionGuid) is launched after the window shows.
                var subdevices = new SubdeviceServiceViewModel(session);
                SubdeviceView.DataContext = subdevices;
                Dispatcher.BeginInvoke(subdevices.LaunchService);

                // A session made without the management API has no audio call, and CallHost makes
                // the call's page only for a mobile-runtime device: elsewhere the control stays off.
                if (session.DeviceInfo.IsMobileRuntime && session.RemoteFeatures.RemoteAudioCall is { } audioCall)
                {
                    AudioCall.Device = session;
                    AudioCall.EnableControls();
                    // A device chosen for "the next call" is applied once the running call has ended.
                    audioCall.AudioCallStopped += () => Dispatcher.Invoke(RaiseDeviceSelectionAcknowledged);
                }

                CallHost.OnLaunchedAsync(this, new MessageEventArgs(session));
                CallHost.OnSessionChanged(this, new ValueEventArgs(remoteChatPanel));
                // The tabs' Can* bindings read the device's checker, made for this session.
                GetViewModel().Refresh();
                Panels.SelectedIndex = panel;
                Show();
            });
        }

        private void RaiseDeviceSelectionAcknowledged()
        {
            var acknowledged = DeviceSelectionAcknowledged;
            DeviceSelectionAcknowledged = null;
            acknowledged?.Invoke();
        }

        /// <summary>
        /// The views with a lifecycle (remote screen and chat, process list) run only while their
        /// tab is selected; the USB tab asks the device for its USB devices when it is entered.
        /// </summary>
        private void Panels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lists inside the tabs raise this event too (it bubbles); a cleared selection
            // belongs to a replaced session.
            if (e.OriginalSource != Panels || Panels.SelectedIndex < 0)
            {
                return;
            }

            foreach (var left in e.RemovedItems.OfType<TabItem>())
            {
                (left.Content as IServiceLifecycle)?.Stop();
            }

            foreach (var entered in e.AddedItems.OfType<TabItem>())
            {
                (entered.Content as IServiceLifecycle)?.Start();
            }

            if (Panels.SelectedItem == UsbPanel)
            {
                ((RemoteUsbViewModel)UsbView.DataContext).RequestEnumerate();
            }
        }
    }
}
