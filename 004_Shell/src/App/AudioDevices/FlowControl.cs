/*
 * Lists three flow-control options; None is 0, so an unset field reads as None.
 */
namespace App.AudioDevices {
    internal enum FlowControl {
        None,
        XonXoff,
        Hardware,
    }
}
