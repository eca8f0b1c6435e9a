using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Xml;

/// <summary>
/// The host-side work of the handlers: the machine's network adapters by name, and the XML
/// settings files in the service's data folder.
/// </summary>
public sealed class HostList
{
    private static readonly object xmlLock = new object();
    private readonly string dataFolder;

    public HostList(string dataFolder)
    {
        this.dataFolder = dataFolder;
    }

    /// <summary>Position of the adapter among this machine's adapters, or -1 when none has that name.</summary>
    public int IndexOf(string adapterName)
    {
        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
        return Array.FindIndex(interfaces, ni => ni.Name == adapterName);
    }

    /// <summary>
    /// Writes one setting into the XML file (relative to the data folder): the element named by
    /// the setting type, under the document element, gets the value; file and element are created
    /// when missing. False when the file cannot be read or written or the type is no XML name.
    /// </summary>
    public bool SetXmlSettings(string settingValue, string settingType, string settingsFilename)
    {
        string path = Path.Combine(dataFolder, settingsFilename);
        lock (xmlLock)
        {
            try
            {
                var document = new XmlDocument();
                if (File.Exists(path))
                {
                    document.Load(path);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
                    document.AppendChild(document.CreateElement("Settings"));
                }

                XmlElement setting = document.DocumentElement[settingType];
                if (setting == null)
                {
                    setting = document.CreateElement(settingType);
                    document.DocumentElement.AppendChild(setting);
                }
                setting.InnerText = settingValue;
                document.Save(path);
                return true;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
            {
                Serilog.Log.Logger.Error(e, "Could not write {SettingType} to {File}", settingType, path);
                return false;
            }
        }
    }
}
