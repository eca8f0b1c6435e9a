/*
 * Two run contexts; Runtime is 0, so an unset value reads as Runtime.
 */
namespace App.AudioDevices {
    internal enum RunContext {
        Runtime,
        User,
    }
}
