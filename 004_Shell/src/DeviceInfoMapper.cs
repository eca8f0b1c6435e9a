/*
 * Copies a DeviceInfo2 into a Tools.DeviceInfo when Receive is called, converting values along the
 * way. MAC text becomes one byte array, the platform kind becomes a number, the OEM string sets a
 * flag, and the update-status text is parsed into an enum. Subdevices are rebuilt through
 * NodeFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

internal sealed class DeviceInfoMapper : IMessageSink {
    public void Receive(Tools.DeviceInfo details, DeviceInfo2 info) {
        // A null source leaves details untouched.
        if (info == null) {
            return;
        }
        details.Name = info.Name;
        details.Notes = info.Notes;
        if (info.NetworkInformation != null) {
            details.PublicIP = info.NetworkInformation.PublicIP;
            // When the MAC text is blank, the existing MacAddress is kept.
            if (!string.IsNullOrWhiteSpace(info.NetworkInformation.MACAddress)) {
                details.MacAddress = ParseMacAddresses(info.NetworkInformation.MACAddress);
            }
        }
        if (info.VersionInfo?.FirmwareVersion != null) {
            details.FirmwareVersion =
               ZENSATIA.Common.ZENSATIAVersion.Parse(info.VersionInfo.FirmwareVersion);
        }
        details.OSPlatformID = ToPlatformId(info.OSPlatformID);
        // OEMID becomes 1 only on a match with either decoded string; otherwise it keeps its
        // previous value.
        if (info.OEM == StringDecoder.GetString(1375967381) || info.OEM == StringDecoder.GetString(1375967384)) {
            details.OEMID = 1;
        }
        details.LastLoginTime = info.LastLoginTime;
        // When parsing fails, the previous UpdateStatus is kept. Enum.TryParse also accepts
        // numeric text.
        if (Enum.TryParse(info.UpdateStatus, out WindowsReleaseMapper.UpdateStatus status)) {
            details.UpdateStatus = status;
        }
        details.RuntimeRequireUserAuthorization = info.RuntimeRequireUserAuthorization;
        details.SystemFamily = (FamilyKind)info.SystemFamilyId;
        var subdevices = new List<IServiceNode>();
        subdevices.AddRange(info.Subdevices.Select(NodeFactory.ToDeviceModel));
        details.SetSubdevices(new ReadOnlyList<IServiceNode>(subdevices));
    }
    /// <summary>
    /// A value that is not listed falls back to 2, the same as Windows.
    /// </summary>
    private static int ToPlatformId(DeviceInfo2.OsPlatformKind platform) => platform switch {
        DeviceInfo2.OsPlatformKind.MacOs => 4,
        DeviceInfo2.OsPlatformKind.Linux => 3,
        DeviceInfo2.OsPlatformKind.Windows => 2,
        DeviceInfo2.OsPlatformKind.Android => 101,
        DeviceInfo2.OsPlatformKind.Ios => 102,
        _ => 2,
    };
    /// <summary>
    /// Expects one address per '\n'-separated line and concatenates their bytes in order. For
    /// example, two 6-byte addresses give a 12-byte array with the second address at offset 6.
    /// PhysicalAddress.Parse throws on text it cannot read.
    /// </summary>
    private static byte[] ParseMacAddresses(string text) {
        var addresses = new List<byte[]>();
        foreach (var line in text.Split('\n')) {
            var bytes = PhysicalAddress.Parse(line).GetAddressBytes();
            addresses.Add(bytes);
        }
        var length = 0;
        foreach (var address in addresses) {
            length += address.Length;
        }
        var result = new byte[length];
        var offset = 0;
        foreach (var address in addresses) {
            Array.Copy(address, 0, result, offset, address.Length);
            offset += address.Length;
        }
        return result;
    }
}
