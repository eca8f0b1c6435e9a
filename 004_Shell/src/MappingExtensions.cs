using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;

/// <summary>
/// maps device entries to device records
/// </summary>
internal static class MappingExtensions
{
    /// <summary>
    /// Arguments goes to the record's description and SubdeviceID to its reference.
    /// </summary>
    public static IDeviceRecord ToPortSettings(this DeviceEntry model)
    {
        NetworkEndpoint res = new();
        res.ID = model.ID;
        res.Name = model.Name;
        res.Type = model.Type;
        res.Port = model.Port;
        res.SetProgram(model.Program);
        res.SetDescription(model.Arguments);
        res.SetPath(model.Path);
        res.SetReference(model.SubdeviceID);
        return res;
    }
}
