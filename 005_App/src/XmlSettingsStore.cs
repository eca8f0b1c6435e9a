public partial class XmlSettingsStore : ISettingsStore
{
    /// <summary>
    /// Full path of the XML file, set once by the constructor from the directory and file name;
    /// every load and save reads it through GetName.
    /// </summary>
    private string filePath = string.Empty;
    /// <summary>
    /// In-memory key/value pairs; every read and write of them locks SyncRoot, and they reach disk
    /// only when Save is called.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, string> settings = new System.Collections.Generic.Dictionary<string, string>();
    public XmlSettingsStore(string directory, string fileName = "config.xml")
    {
        // The path is set before the virtual hooks run, so overrides of OnInitialized and the load
        // in Start already see it; both calls run before any derived constructor body.
        CombineFilePath(directory, fileName);
        OnInitialized();
        Start();
    }
    /// <summary>
    /// Static, so one lock is shared by every instance, even instances that point at different
    /// files.
    /// </summary>
    private static readonly object SyncRoot = new object();
    public string GetName()
    {
        return filePath;
    }
    private void SetFilePath(string path)
    {
        filePath = path;
    }
    protected virtual void OnInitialized()
    {
    }
    public void Start()
    {
        OnLoading();
        try
        {
            // A missing file leaves the settings empty and returns before OnLoaded is raised.
            if (!System.IO.File.Exists(GetName())) return;
            System.Xml.XmlDocument document = LoadDocument();
            ReadSettings(document);
        }
        catch (System.Exception exception)
        {
            // Load failures, including the AggregateException raised after all retries, go to
            // OnError instead of escaping Start or the constructor.
            OnError(exception);
        }
        OnLoaded();
    }
    protected virtual void OnLoading()
    {
    }
    protected virtual void OnLoaded()
    {
    }
    private System.Xml.XmlDocument LoadDocument()
    {
        System.Collections.Generic.List<System.Exception> errors = new System.Collections.Generic.List<System.Exception>();
        // Up to four attempts, with waits of 100, 200 and 300 ms between them, so a file briefly
        // held by another writer can still be read; no wait follows the last try.
        for (int attempt = 0; attempt < 4; attempt++)
        {
            try
            {
                using (System.IO.FileStream stream = System.IO.File.Open(GetName(), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // DTDs are rejected and no resolver is set, so the reader fetches no external
                    // entities.
                    System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings
                    {
                        DtdProcessing = System.Xml.DtdProcessing.Prohibit,
                        XmlResolver = null
                    };
                    System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, readerSettings);
                    System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                    document.Load(reader);
                    return document;
                }
            }
            catch (System.Exception exception)
            {
                errors.Add(exception);
                if (attempt < 3) System.Threading.Thread.Sleep(100 * (attempt + 1));
            }
        }
        // The aggregate carries the exception from each of the four attempts.
        throw new System.AggregateException(ResourceStrings.GetString(-1659883084), errors);
    }
    private void ReadSettings(System.Xml.XmlDocument document)
    {
        lock (SyncRoot)
        {
            // Clearing and refilling under the same lock means a concurrent GetSetting never sees
            // a mix of old and new entries.
            settings.Clear();
            ReadSettings(document, settings);
        }
    }
    private static void ReadSettings(System.Xml.XmlDocument document, System.Collections.Generic.Dictionary<string, string> target)
    {
        foreach (System.Xml.XmlNode node in document.SelectNodes(ResourceStrings.GetString(-1659883159)))
        {
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                System.Xml.XmlElement element = child as System.Xml.XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.Name == ResourceStrings.GetString(-1659883150))
                {
                    // A later entry with the same key overwrites an earlier one; an entry that
                    // lacks either attribute throws, and that ends the load through OnError.
                    string key = element.Attributes[ResourceStrings.GetString(-1659883250)].InnerText;
                    string value = element.Attributes[ResourceStrings.GetString(-1659883259)].InnerText;
                    target[key] = value;
                }
            }
        }
    }
    public void Save()
    {
        OnSaving();
        try
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            System.Xml.XmlElement root = document.CreateElement(ResourceStrings.GetString(-1659883247));
            document.AppendChild(root);
            AppendHeader(document, root);
            AppendSettings(document, root);
            // The existing file is read here, before SaveDocument truncates it, so elements other
            // than the header and the settings group survive the rewrite.
            if (System.IO.File.Exists(GetName()))
            {
                CopyOtherElements(document, root);
            }
            System.Xml.XmlProcessingInstruction declaration = document.CreateProcessingInstruction(ResourceStrings.GetString(-1659883230), ResourceStrings.GetString(-1659883208));
            // Inserted before the root element so that the instruction comes first in the file.
            document.InsertBefore(declaration, document.ChildNodes[0]);
            SaveDocument(document);
        }
        catch (System.Exception exception)
        {
            OnError(exception);
        }
        OnSaved();
    }
    protected virtual void OnSaving()
    {
    }
    protected virtual void OnSaved()
    {
    }
    private void AppendHeader(System.Xml.XmlDocument document, System.Xml.XmlElement root)
    {
        System.Xml.XmlElement header = document.CreateElement(ResourceStrings.GetString(-1659883299));
        header.InnerText = ResourceStrings.GetString(-1659883281);
        root.AppendChild(header);
    }
    private void AppendSettings(System.Xml.XmlDocument document, System.Xml.XmlElement root)
    {
        lock (SyncRoot)
        {
            System.Xml.XmlElement group = document.CreateElement(ResourceStrings.GetString(-1659883291));
            root.AppendChild(group);
            foreach (string key in settings.Keys)
            {
                System.Xml.XmlElement entry = document.CreateElement(ResourceStrings.GetString(-1659883150));
                group.AppendChild(entry);
                System.Xml.XmlAttribute keyAttribute = document.CreateAttribute(ResourceStrings.GetString(-1659883250));
                keyAttribute.InnerText = key;
                entry.SetAttributeNode(keyAttribute);
                System.Xml.XmlAttribute valueAttribute = document.CreateAttribute(ResourceStrings.GetString(-1659883259));
                valueAttribute.InnerText = settings[key];
                entry.SetAttributeNode(valueAttribute);
            }
        }
    }
    private void CopyOtherElements(System.Xml.XmlDocument document, System.Xml.XmlElement root)
    {
        foreach (System.Xml.XmlNode node in LoadDocument().SelectNodes(ResourceStrings.GetString(-1659883274)))
        {
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                System.Xml.XmlElement element = child as System.Xml.XmlElement;
                if (element == null)
                {
                    continue;
                }
                // The header and the settings group are skipped because fresh copies of both were
                // already appended above.
                if (element.Name != ResourceStrings.GetString(-1659883291) && element.Name != ResourceStrings.GetString(-1659883299))
                {
                    System.Xml.XmlNode imported = root.OwnerDocument.ImportNode(element, true);
                    root.AppendChild(imported);
                }
            }
        }
    }
    private void SaveDocument(System.Xml.XmlDocument document)
    {
        for (int attempt = 0; attempt < 4; attempt++)
        {
            try
            {
                // Create truncates any existing file; FileShare.None keeps other handles out while
                // it is open, and WriteThrough sends writes past the cache.
                using (System.IO.FileStream stream = new System.IO.FileStream(GetName(), System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 2048, System.IO.FileOptions.WriteThrough))
                {
                    document.Save(stream);
                    break;
                }
            }
            catch
            {
                // Uses the same back-off as loading; after the fourth failure the exception is
                // rethrown to Save, which hands it to OnError.
                if (attempt < 3)
                {
                    System.Threading.Thread.Sleep(100 * (attempt + 1));
                    continue;
                }
                throw;
            }
        }
    }
    public T GetSetting<T>(string key, T defaultValue = default(T))
    {
        try
        {
            lock (SyncRoot)
            {
                string value;
                if (settings.TryGetValue(key, out value))
                {
                    // The stored text is parsed by the type's TypeDescriptor converter, e.g. "42"
                    // becomes 42 for int; a parse failure drops into the catch below, and
                    // defaultValue is returned.
                    return (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(value);
                }
                return defaultValue;
            }
        }
        catch
        {
        }
        return defaultValue;
    }
    public void SetSetting(string key, string value)
    {
        lock (SyncRoot)
        {
            // A null value deletes the key, so a later GetSetting returns its default; neither a
            // removal nor an update is written to the file until Save runs.
            if (value == null)
            {
                settings.Remove(key);
                return;
            }
            settings[key] = value;
        }
    }
    protected virtual void OnError(System.Exception exception)
    {
    }
    private void CombineFilePath(string directory, string fileName)
    {
        SetFilePath(System.IO.Path.Combine(directory, fileName));
    }
}
