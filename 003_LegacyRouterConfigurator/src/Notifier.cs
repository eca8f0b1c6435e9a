using System.IO;

/// <summary>
/// The configurator's settings: name/value pairs in the XML settings store (Settings.xml under
/// AppPaths.GetAppDataDir()), written on every change.
/// </summary>
internal sealed class Notifier
{
    private static Notifier instance;
    private static readonly object SyncRoot = new object();
    private readonly string directory;
    private readonly XmlSettingsStore store;

    private Notifier(string directory)
    {
        this.directory = directory;
        store = new XmlSettingsStore(directory, "Settings.xml");
    }

    /// <summary>The store of the current data folder (a new one when the folder changed).</summary>
    public static Notifier GetInstance()
    {
        lock (SyncRoot)
        {
            string current = AppPaths.GetAppDataDir();
            if (instance == null || instance.directory != current) instance = new Notifier(current);
            return instance;
        }
    }

    /// <summary>The stored value converted to T; the default when absent or not convertible.</summary>
    public T GetSetting<T>(string key, T defaultValue) => store.GetSetting(key, defaultValue);

    public void SetSetting(string key, string value)
    {
        store.SetSetting(key, value);
        Directory.CreateDirectory(directory);
        store.Save();
    }

    /// <summary>Records a state the application reports (e.g. the sign-in mode) among the settings.</summary>
    public void Publish(string key, string value) => SetSetting(key, value);
}
