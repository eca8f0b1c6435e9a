using System;
using System.Collections.Generic;

/// <summary>
/// The client's command line: the values DeviceConnectionViewModel's constructors take, each as
/// "--name value" under its parameter name. With a target the client connects through the cloud
/// (configName, apiAddress, accountGuid, targetId, loginGuid, optional proSessionGuid, the
/// --isInteractive switch); without one it connects to a LAN device. clientId, options and
/// language apply to both.
/// </summary>
internal sealed class StartOptions
{
    public string ConfigName { get; private set; } = string.Empty;
    public string ApiAddress { get; private set; } = string.Empty;
    public Guid AccountGuid { get; private set; }
    public string TargetId { get; private set; } = string.Empty;
    public Guid LoginGuid { get; private set; }
    public Guid? ProSessionGuid { get; private set; }
    public bool IsInteractive { get; private set; }
    public string ClientId { get; private set; } = string.Empty;
    public string OptionsValue { get; private set; } = string.Empty;
    public string Language { get; private set; } = string.Empty;

    /// <summary>A cloud connection to TargetId; otherwise a connection to a LAN device.</summary>
    public bool IsCloud => TargetId.Length > 0;

    /// <summary>Throws ArgumentException for an unknown name or a missing value, FormatException for a bad GUID.</summary>
    public static StartOptions Parse(IReadOnlyList<string> args)
    {
        var options = new StartOptions();
        for (int i = 0; i < args.Count; i++)
        {
            string name = args[i];
            if (name == "--isInteractive")
            {
                options.IsInteractive = true;
                continue;
            }

            if (!name.StartsWith("--", StringComparison.Ordinal) || i + 1 >= args.Count)
                throw new ArgumentException("Expected --name value: " + name);
            string value = args[++i];
            switch (name.Substring(2))
            {
            case "configName": options.ConfigName = value; break;
            case "apiAddress": options.ApiAddress = value; break;
            case "accountGuid": options.AccountGuid = Guid.Parse(value); break;
            case "targetId": options.TargetId = value; break;
            case "loginGuid": options.LoginGuid = Guid.Parse(value); break;
            case "proSessionGuid": options.ProSessionGuid = Guid.Parse(value); break;
            case "clientId": options.ClientId = value; break;
            case "options": options.OptionsValue = value; break;
            case "language": options.Language = value; break;
            default: throw new ArgumentException("Unknown option: " + name);
            }
        }
        return options;
    }
}
