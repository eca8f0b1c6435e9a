namespace Shell
{
    internal sealed partial class MainWindow2
    {
        /// <summary>The view model the window shows (its DataContext).</summary>
        public DeviceConnectionViewModel GetViewModel() => (DeviceConnectionViewModel)DataContext;

        /// <summary>The device's panels show the connected session.</summary>
        public void OnDeviceConnected(RemoteDeviceSession session)
        {
            Panels.DataContext = session;
            Show();
        }
    }
}
