/*
 * Defines five mount states, numbered 0 to 4 in declaration order; NotAvailable is 0 and the
 * default.
 */
namespace App.AudioDevices {
    internal enum MountState {
        NotAvailable,
        Mounted,
        Unmounting,
        Unmounted,
        Mounting,
    }
}
