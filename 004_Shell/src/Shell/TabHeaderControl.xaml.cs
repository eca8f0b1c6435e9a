/*
 * Creates its own DeviceConnection2 as the DataContext. OnAction passes the event's payload to
 * SetDevice only when the DataContext is a DeviceViewModel2, and otherwise does nothing.
 */
using System.Windows.Controls;

namespace Shell {
    
    internal sealed partial class ActionPanel : System.Windows.Controls.UserControl {
        
        public ActionPanel() {
            this.InitializeComponent();
            this.DataContext = new DeviceConnection2();
        }

        internal void OnAction(object sender, MessageEventArgs args) {
            if ((this.DataContext is DeviceViewModel2)) {
                ((DeviceViewModel2)(this.DataContext)).SetDevice(args.GetPayload());
            }
        }
    }
}
