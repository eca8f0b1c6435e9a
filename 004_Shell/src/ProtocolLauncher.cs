/*
 * Launches the settings applet registered for the branded protocol by reading its command from the
 * classes root registry. The marker it returns reports the outcome: FirstMarker when the key is
 * missing, ThirdMarker when the command is empty, and SecondMarker after the start.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class ProtocolLauncher : IRequestFactory
{
    public Marker CreateRequest()
    {
        return ProcessSettingsProtocol(BrandingResources.AppResources.SettingsAppletProtocol, null);
    }

    private static Marker ProcessSettingsProtocol(string protocol, string qsOption)
    {
        string appletSubKey = protocol + StringDecoder.GetString(1375937061);
        using (RegistryKey appletKey = Registry.ClassesRoot.OpenSubKey(appletSubKey)) {
            if (appletKey == null) {
                return new Marker.FirstMarker();
            }
            string exePath = appletKey.GetValue((string)null)?.ToString();
            if (string.IsNullOrEmpty(exePath)) {
                return new Marker.ThirdMarker();
            }
            // Takes the text between the first two quotes, so "a.exe" "%1" starts a.exe; qsOption
            // is null on this path.
            Process.Start(exePath.Split('"', StringSplitOptions.None)[1], qsOption);
            return new Marker.SecondMarker();
        }
    }
}
