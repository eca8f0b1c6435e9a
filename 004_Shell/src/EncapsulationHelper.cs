using System;
using System.Collections.Generic;
using ZENSATIA.Common;
using Encapsulation = App.AudioDevices.DataPortMode;

using LocalizationResources;

using Shell;

using ToolsResources;

static class EncapsulationHelper
{
    public static IList<EditionInfo> GetEncapsulations(Int64 aseDeviceVersion)
    {
        var encapsulations = new List<EditionInfo>
        {
            new EditionInfo(LocalizationResources_DeviceConnection.EncapsulationDescription_Data, Encapsulation.DataOnly)
        };

        if (aseDeviceVersion >= EncapsulationHelper.s_ZENSATIAVersionNumber3_9_0_4)
        {
            encapsulations.Add(new EditionInfo(LocalizationResources_DeviceConnection.EncapsulationDescription_DataPortConfig, Encapsulation.DataPortConfig));
        }

        encapsulations.Add(new EditionInfo(LocalizationResources_DeviceConnection.EncapsulationDescription_DataPortConfigCtrlSignals, Encapsulation.DataPortConfigCtrlSignals));
        return encapsulations;
    }

    /// <summary>
    /// Older firmware keeps a Telnet flag instead of a mode: true maps to
    /// DataPortConfigCtrlSignals, false to DataOnly.
    /// </summary>
    public static Encapsulation GetEncapsulation(Int64 aseDeviceVersion, SerialPortConnection v2Sub)
    {
        return aseDeviceVersion < EncapsulationHelper.s_ZENSATIAVersionNumber3_9_0_4
            ? v2Sub.Telnet ? Encapsulation.DataPortConfigCtrlSignals : Encapsulation.DataOnly
            : v2Sub.Encapsulation;
    }

    public static void SetEncapsulation(Int64 aseDeviceVersion, SerialPortConnection v2Sub, Encapsulation encapsulation)
    {
        if (aseDeviceVersion >= EncapsulationHelper.s_ZENSATIAVersionNumber3_9_0_4)
        {
            v2Sub.Encapsulation = encapsulation;
        }
        else
        {
            // Any non-zero mode sets Telnet, so a DataPortConfig choice would read back as
            // DataPortConfigCtrlSignals on older devices.
            v2Sub.Telnet = (Int32)encapsulation is not 0;
        }
    }

    static readonly Int64 s_ZENSATIAVersionNumber3_9_0_4 = new ZENSATIAVersion(3, 9, 0, 4).ToNumber();
}
