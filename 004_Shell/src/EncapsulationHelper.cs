using System;
using System.Collections.Generic;
using ZENSATIA.Common;
using Encapsulation = App.AudioDevices.DataPortMode;

using LocalizationResources;

using Shell;

using ToolsResources;

static class EncapsulationHelper
{
    /// <summary>
    /// Below the threshold there are two entries, DataOnly and DataPortConfigCtrlSignals; at or
    /// above it, DataPortConfig is inserted between them.
    /// </summary>
    public static IList<EditionInfo> GetEncapsulations(Int64 deviceVersion)
    {
        var encapsulations = new List<EditionInfo>
        {
            new EditionInfo(LocalizationResources_DeviceConnection.EncapsulationDescription_Data, Encapsulation.DataOnly)
        };

        if (deviceVersion >= EncapsulationHelper.s_ZENSATIAVersionNumber3_9_0_4)
        {
            encapsulations.Add(new EditionInfo(LocalizationResources_DeviceConnection.EncapsulationDescription_DataPortConfig, Encapsulation.DataPortConfig));
        }

        encapsulations.Add(new EditionInfo(LocalizationResources_DeviceConnection.EncapsulationDescription_DataPortConfigCtrlSignals, Encapsulation.DataPortConfigCtrlSignals));
        return encapsulations;
    }

    public static Encapsulation GetEncapsulation(Int64 deviceVersion, SerialPortConnection connection)
    {
        // On older devices a true Telnet flag reads back as DataPortConfigCtrlSignals and a false
        // one as DataOnly.
        return deviceVersion < EncapsulationHelper.s_ZENSATIAVersionNumber3_9_0_4
            ? connection.Telnet ? Encapsulation.DataPortConfigCtrlSignals : Encapsulation.DataOnly
            : connection.Encapsulation;
    }

    public static void SetEncapsulation(Int64 deviceVersion, SerialPortConnection connection, Encapsulation encapsulation)
    {
        if (deviceVersion >= EncapsulationHelper.s_ZENSATIAVersionNumber3_9_0_4)
        {
            connection.Encapsulation = encapsulation;
        }
        else
        {
            // Any mode whose numeric value is non-zero turns Telnet on.
            connection.Telnet = (Int32)encapsulation is not 0;
        }
    }

    static readonly Int64 s_ZENSATIAVersionNumber3_9_0_4 = new ZENSATIAVersion(3, 9, 0, 4).ToNumber();
}
