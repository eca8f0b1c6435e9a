/*
 * Hosts the device file-transfer view, building its view model from the session and this control.
 */
using System.Windows.Controls;

namespace Shell {
    internal sealed partial class DeviceListView : UserControl {
        public DeviceListView(RemoteDeviceSession session) {
            InitializeComponent();
            DataContext = new FileTransferViewModel2(session, this);
        }
    }
}
