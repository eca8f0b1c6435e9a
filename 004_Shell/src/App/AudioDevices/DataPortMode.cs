/*
 * Names three data-port modes, numbered 0 to 2 in declaration order; DataOnly is 0, so an unset
 * value reads as DataOnly.
 */
namespace App.AudioDevices {
    internal enum DataPortMode {
        DataOnly,
        DataPortConfigCtrlSignals,
        DataPortConfig,
    }
}
