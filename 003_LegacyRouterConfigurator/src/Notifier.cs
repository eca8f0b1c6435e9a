using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

/// <summary>
/// The configurator's settings: name/value pairs kept in one XML file under AppPaths.GetAppDataDir()
/// (Settings.xml), written on every change.
/// </summary>
internal sealed class Notifier
{
    private static Notifier instance;
    private static readonly object SyncRoot = new object();
    private readonly string filePath;
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();

    private Notifier(string filePath)
    {
        this.filePath = filePath;
        if (File.Exists(filePath))
        {
            foreach (XElement entry in XDocument.Load(filePath).Root.Elements("Setting"))
                values[(string)entry.Attribute("Name")] = (string)entry.Attribute("Value");
        }
    }

    /// <summary>The store of the current data folder (a new one when the folder changed).</summary>
    public static Notifier GetInstance()
    {
        lock (SyncRoot)
        {
            string path = Path.Combine(AppPaths.GetAppDataDir(), "Settings.xml");
            if (instance == null || instance.filePath != path) instance = new Notifier(path);
            return instance;
        }
    }

    /// <summary>The stored value converted to T; the default when absent or not convertible.</summary>
    public T GetSetting<T>(string key, T defaultValue)
    {
        lock (SyncRoot)
        {
            if (!values.TryGetValue(key, out string text) || text == null) return defaultValue;
            try
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }

    public void SetSetting(string key, string value)
    {
        lock (SyncRoot)
        {
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            new XDocument(new XElement("Settings", values.Select(v => new XElement("Setting", new XAttribute("Name", v.Key), new XAttribute("Value", v.Value ?? string.Empty))))).Save(filePath);
        }
    }
}
