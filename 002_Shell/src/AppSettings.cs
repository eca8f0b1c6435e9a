/*
 * Keeps one shared set of application settings in memory and persists it as a single XML file in
 * the per-user local application data folder. The settings are flat string key/value pairs, per-id
 * groups of key/value pairs keyed by the hex form of a byte array, saved credentials whose secrets
 * are protected for the current user, a zoom value, and on Linux two lists of mount entries.
 * GetInstance builds and loads the object once. Load replaces each section from the file under
 * that section's lock, and Save rebuilds the whole document from memory and overwrites the file. A
 * file watcher on the same file reloads the settings after outside edits, reapplies the log level
 * and calls the registered change handlers.
 */
using System;
using System.Runtime.Versioning;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using BrandingResources;
using Serilog;

internal sealed class AppSettings
{
    /// <summary>
    /// Private so that GetInstance is the only way to get an instance. GetDataFolder creates the
    /// folder if needed before the FileSystemWatcher is built on it, because the watcher's
    /// constructor throws for a directory that does not exist.
    /// </summary>
    private AppSettings()
    {
        SetFilePath(Path.Combine(GetDataFolder(), ResourceLookup.ans(-657395307)));
        values = new Dictionary<string, string>();
        
        // The mount lists exist only on Linux, so elsewhere GetMounts and GetBindMounts return
        // null and Load and Save skip the mount section.
        if (OperatingSystem.IsLinux())
        {
            mounts = new List<MountEntry>();
            bindMounts = new List<MountEntry>();
        }
        hashedValues = new Dictionary<string, Dictionary<string, string>>();
        credentials = new List<SavedCredential>();

        // The watcher's filter is the settings file name itself, so only changes to that file
        // raise events.
        watcher = new FileSystemWatcher(GetDataFolder(), ResourceLookup.ans(-657395307))
        {
            EnableRaisingEvents = true
        };
        
        watcher.Changed += OnSettingsFileChanged;
    }

    internal struct MountEntry
    {
        public string Source;
        public string Target;
    }
    
    internal delegate void ChangedHandler();

    private string filePath;
    private float zoom;
    public string[] tags;
    private Dictionary<string, string> values;
    private List<MountEntry> mounts;
    private List<MountEntry> bindMounts;
    private Dictionary<string, Dictionary<string, string>> hashedValues;
    private readonly List<SavedCredential> credentials;
    private FileSystemWatcher watcher;
    private String appDataFolder= string.Empty;
    
    private object valuesLock = new object();
    private object hashedValuesLock = new object();
    private readonly object credentialsLock = new object();
    
    /// <summary>
    /// Used only by GetInstance to serialise the first construction.
    /// </summary>
    private static readonly object instanceLock = new object();
    private static AppSettings instance = null;
    
    private ChangedHandler changedHandler;
    
    /// <summary>
    /// Uses double-checked locking. The new object is loaded completely and only then assigned to
    /// instance, so a thread that sees a non-null instance gets settings that have already been
    /// read from disk.
    /// </summary>
    public static AppSettings GetInstance()
    {
        if (instance == null)
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    var created = new AppSettings();
                    created.Load();
                    instance = created;
                }
            }
        }

        return instance;
    }
    
    public string GetFilePath()
    {
        return filePath;
    }

    public void SetFilePath(string path)
    {
        filePath = path;
    }

    public float GetZoom()
    {
        return zoom;
    }

    public void SetZoom(float value)
    {
        zoom = value;
    }
    
    /// <summary>
    /// Linear scan with ordinal string equality. A null tags array counts as having no tags.
    /// </summary>
    public bool HasTag(string tag)
    {
        if (tags != null)
        {
            foreach (string e in tags)
            {
                if (e == tag)
                    return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Computed on the first call and cached in appDataFolder. Each later call returns the same
    /// path without touching the disk. The directory is created on first use, so callers can write
    /// into it straight away.
    /// </summary>
    public string GetAppDataFolder()
    {
        if (appDataFolder == string.Empty)
        {
            string tryDir = string.Empty;

            tryDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AppResources.RelativeApplicationDataPath);

            if ((!String.IsNullOrEmpty(tryDir)))
            {
                if (!Directory.Exists(tryDir))
                    Directory.CreateDirectory(tryDir);
            }

            appDataFolder = tryDir;
        }

        return appDataFolder;
    }

    /// <summary>
    /// The data folder and the cache folder resolve to the same directory.
    /// </summary>
    public string GetDataFolder()
    {
        return GetAppDataFolder();
    }

    public string GetCacheFolder()
    {
        return GetAppDataFolder();
    }

    public string GetSharedFolder()
    {
        return PlatformHelper.GetBaseDirectory();
    }
    
    public bool ContainsKey2(string key)
    {
        return values.ContainsKey(key);
    }

    /// <summary>
    /// A missing key or text that does not parse gives the default. For example, "42" returns 42,
    /// while "abc" or a missing key returns defaultValue. Parsing uses int.TryParse with the
    /// current culture.
    /// </summary>
    public int GetInt(string key, int defaultValue)
    {
        lock (valuesLock)
        {
            if (!values.TryGetValue(key, out var tryget))
                return defaultValue;
            
            if (int.TryParse(tryget, out var result))
                return result;
            
            return defaultValue;
        }
    }
    
    public string GetString(string key, string defaultValue)
    {
        lock (valuesLock)
        {
            return values.TryGetValue(key, out string tryget) ? tryget : defaultValue;
        }
    }
    
    /// <summary>
    /// Converts the stored text with the TypeDescriptor converter for T, for example "True" to true
    /// for bool. Any failure, including a converter that cannot handle strings, is swallowed and
    /// default(T) is returned. That result is the same as for a missing key.
    /// </summary>
    public T GetValue<T>(string key)
    {
        try
        {
            lock (valuesLock)
            {
                if (values.TryGetValue(key, out var text))
                {
                    var tryconvert = TypeDescriptor.GetConverter(typeof(T))
                        .ConvertFromString(text);
                    return (T)tryconvert;
                }
            }
        }
        catch
        {
        }

        return default(T);
    }
    
    /// <summary>
    /// Behaves like GetValue&lt;T&gt;(key), except that a missing key or a failed conversion
    /// returns the caller's defaultValue instead of default(T).
    /// </summary>
    public T GetValue<T>(string key, T defaultValue)
    {
        try
        {
            lock (valuesLock)
            {
                if (values.TryGetValue(key, out var text))
                {
                    var tryconvert = TypeDescriptor.GetConverter(typeof(T))
                        .ConvertFromString(text);
                    return (T)tryconvert;
                }
            }
        }
        catch
        {
        }

        return defaultValue;
    }

    /// <summary>
    /// Bytes are stored as Base64 text under an ordinary key. A missing or empty value gives an
    /// empty array, and text that is not valid Base64 makes Convert.FromBase64String throw.
    /// </summary>
    public byte[] GetBytes(string key)
    {
        string text = GetString(key, string.Empty);
        if (string.IsNullOrEmpty(text))
            return Array.Empty<byte>();

        return Convert.FromBase64String(text);
    }

    public void SetBytes(string key, byte[] value)
    {
        SetString(key, Convert.ToBase64String(value));
    }

    /// <summary>
    /// Passing null deletes the key rather than storing a null value, so GetString then falls back
    /// to its default.
    /// </summary>
    public void SetString(string key, string value)
    {
        lock (valuesLock)
        {
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
        }
    }

    /// <summary>
    /// Sections are read in a fixed order: zoom, mounts, values, hashed values, credentials. An
    /// exception stops at the section that failed and is only logged, so later sections keep their
    /// previous contents. A missing file returns early and leaves everything as it is.
    /// </summary>
    public void Load()
    {
        XmlDocument? document = null;
        try
        {
            if (!File.Exists(GetFilePath()))
                return;

            document = ReadDocument();
            // Zoom and mounts are read before the values, outside their locks. If the zoom node is
            // missing, the current zoom is kept and the rest of the file is still read.
            ReadZoom(document);

            if (OperatingSystem.IsLinux())
                ReadMounts(document);

            // Each collection is cleared and refilled inside its own lock, so readers never see a
            // mix of old and new entries in that collection.
            lock (valuesLock)
            {
                values.Clear();
                ReadValues(document);
            }
            
            lock (hashedValuesLock)
            {
                hashedValues.Clear();
                ReadHashedValues(document);
            }
            
            lock (credentialsLock)
            {
                credentials.Clear();
                ReadCredentials(document);
            }
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, ResourceLookup.ans(-657395324) );
        }
    }

    /// <summary>
    /// The watcher is switched off while the file is written so that this process's own write does
    /// not trigger OnSettingsFileChanged and a reload. Because failures are caught and logged, the
    /// watcher is switched back on even when writing fails.
    /// </summary>
    public void Save()
    {
        DisableWatcher();
        try
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(ResourceLookup.ans(-657395708));
            document.AppendChild(root);
            // The fixed header element is always the first child of the root, ahead of the
            // sections.
            WriteHeader(document, root);

            lock (valuesLock)
            {
                WriteValues(document, root);
            }

            if (OperatingSystem.IsLinux())
            {
                WriteMounts(document, root);
            }

            lock (hashedValuesLock)
            {
                WriteHashedValues(document, root);
            }

            lock (credentialsLock)
            {
                WriteCredentials(document, root);
            }

            // The processing instruction is inserted ahead of the root element so that it comes
            // first in the saved file.
            XmlProcessingInstruction instruction = document.CreateProcessingInstruction(ResourceLookup.ans(-657395657), ResourceLookup.ans(-657395651));
            document.InsertBefore(instruction, document.ChildNodes[0]);
            WriteDocument(document);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, ResourceLookup.ans(-657395372));
        }

        EnableWatcher();
    }

    /// <summary>
    /// Loads the current file first, so values imported from the legacy file are merged over the
    /// settings already on disk before ImportFile saves them.
    /// </summary>
    public void ImportLegacy()
    {
        Load();

        string inputFile = Path.Combine(PlatformHelper.GetBaseDirectory(), ResourceLookup.ans(-657395356), ResourceLookup.ans(-657395438), ResourceLookup.ans(-657395452));
        if (!File.Exists(inputFile))
            return;

        ImportFile(inputFile);
    }

    /// <summary>
    /// Values are parsed into a separate dictionary so that a malformed file cannot leave the live
    /// values half replaced. Matching keys are then overwritten and other keys are kept. Save runs
    /// in finally, so the current state is written even if the import fails.
    /// </summary>
    public void ImportFile(string path)
    {
        try
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);

            Dictionary<string, string> imported = new Dictionary<string, string>();
            ReadValues(document, imported);
            // Copies one imported key to a second key when only the first is present. For example,
            // if the file has the first key with value "x" and lacks the second, both end up as
            // "x". An existing second key is left untouched.
            if (imported.ContainsKey(ResourceLookup.ans(-657395395)) && !imported.ContainsKey(ResourceLookup.ans(-657395415)))
                imported[ResourceLookup.ans(-657395415)] = imported[ResourceLookup.ans(-657395395)];

            lock (valuesLock)
            {
                foreach (var pair in imported)
                    values[pair.Key] = pair.Value;
            }
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, ResourceLookup.ans(-657395004));
        }
        finally
        {
            Save();
        }
    }
    
    private void DisableWatcher()
    {
        watcher.EnableRaisingEvents = false;
    }
    

    private void EnableWatcher()
    {
        watcher.EnableRaisingEvents = true;
    }

    private void ReadZoom(XmlDocument document)
    {
        // Only the first matching node is used if there are several.
        XmlNodeList nodes = document.SelectNodes(ResourceLookup.ans(-657395044));
        if (nodes == null || nodes.Count == 0)
            return;
        // Parsed with the invariant culture so a saved "1.5" reads the same under any locale. A
        // missing node keeps the current zoom; a bad number throws up to Load.
        SetZoom(Single.Parse(nodes[0].InnerText, NumberFormatInfo.InvariantInfo));
    }

    /// <summary>
    /// Writes one element with fixed text. Nothing in Load reads it back.
    /// </summary>
    private void WriteHeader(XmlDocument document, XmlElement parent)
    {
        XmlElement device = document.CreateElement(ResourceLookup.ans(-657395240));
        device.InnerText = ResourceLookup.ans(-657395254);
        parent.AppendChild(device);
    }
    
    private void ReadValues(XmlDocument document)
    {
        ReadValues(document,values);
    }

    /// <summary>
    /// Walks every element child of each matching section node. Text and comment children are
    /// skipped, and only elements with the value element name are used. A later duplicate key
    /// overwrites an earlier one. A missing key or value attribute throws a NullReferenceException,
    /// which reaches the caller's catch.
    /// </summary>
    private void ReadValues(XmlDocument document, Dictionary<string, string> target)
    {
        XmlNode? isub = null;
        foreach (XmlNode req in document.SelectNodes(ResourceLookup.ans(-657395636)))
        {
            foreach (XmlNode item1 in req.ChildNodes)
            {
                if (item1 is XmlElement)
                {
                    isub = item1;
                    if (isub.Name == ResourceLookup.ans(-657395609))
                    {
                        string palias = isub.Attributes[ResourceLookup.ans(-657395605)].InnerText;
                        string pdata = isub.Attributes[ResourceLookup.ans(-657395696)].InnerText;

                        target[palias] = pdata;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Save calls this while holding valuesLock. It writes one element per key, using the same
    /// element and attribute names that ReadValues looks for, so the values round-trip.
    /// </summary>
    private void WriteValues(XmlDocument document, XmlElement parent)
    {
        string key = null;

        XmlElement valuesElement = document.CreateElement(ResourceLookup.ans(-657395216));
        parent.AppendChild(valuesElement);
        foreach (var item in values.Keys)
        {
            key = item;

            XmlElement valueElement = document.CreateElement(ResourceLookup.ans(-657395609));
            valuesElement.AppendChild(valueElement);
            XmlAttribute keyAttribute = document.CreateAttribute(ResourceLookup.ans(-657395605));
            keyAttribute.InnerText = key;
            valueElement.SetAttributeNode(keyAttribute);
            XmlAttribute valueAttribute = document.CreateAttribute(ResourceLookup.ans(-657395696));
            valueAttribute.InnerText = values[key];
            valueElement.SetAttributeNode(valueAttribute);
        }
    }
    
    /// <summary>
    /// Makes up to four attempts, waiting 100, 200 and then 300 ms after the first three failures,
    /// which is at most 600 ms in total. The fourth failure is rethrown to Save. FileMode.Create
    /// truncates any existing file, FileShare.None keeps other readers out during the write, and
    /// WriteThrough asks the OS to write through to disk.
    /// </summary>
    private void WriteDocument(XmlDocument document)
    {
        for (int attempt = 0; attempt < 4; attempt++)
        {
            try
            {
                var stream = new FileStream(GetFilePath(), FileMode.Create, FileAccess.Write, FileShare.None, 2048,
                    FileOptions.WriteThrough);
                using var output = stream;
                
                {
                    document.Save(output);
                }

                break;
            }
            catch
            {
                if (attempt < 3)
                {
                    int delay = 100 * (attempt + 1);
                    Thread.Sleep(delay);
                }
                else
                    throw;
            }
        }
    }

    /// <summary>
    /// Uses the same retry pattern as WriteDocument: four attempts with 100, 200 and 300 ms waits,
    /// then the last exception is rethrown to Load. FileShare.Read lets other readers open the file
    /// at the same time.
    /// </summary>
    private XmlDocument ReadDocument()
    {
        for (int attempt = 0; attempt < 4; attempt++)
        {
            try
            {
                var stream = File.Open(GetFilePath(), FileMode.Open, FileAccess.Read, FileShare.Read);
                using var input = stream;
                {
                    // With DTD processing prohibited, a file containing a DOCTYPE fails to load. A
                    // null resolver means no external resources are fetched while parsing.
                    var readerSettings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null
                    };

                    using var reader = XmlReader.Create(input, readerSettings);
                    var document = new XmlDocument();
                    document.Load(reader);
                            
                    return document;
                }
            }
            catch
            {
                if (attempt < 3)
                {
                    int delay = 100 * (attempt + 1);
                    Thread.Sleep(delay);
                }
                else
                    throw;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Both lists are cleared first, so entries removed from the file disappear from memory. Each
    /// child of a matching node is routed by its type attribute into mounts or bindMounts. Entries
    /// with any other type are dropped, and missing attributes throw.
    /// </summary>
    [SupportedOSPlatform("linux")]
    private void ReadMounts(XmlDocument document)
    {
        string sendType;
        XmlNode inode;
        mounts.Clear();
        bindMounts.Clear();

        XmlNodeList inodeList;

        inodeList = document.SelectNodes(ResourceLookup.ans(-657395018));

        foreach (XmlNode inodeParent in inodeList)
        {
            foreach (XmlNode item in inodeParent.ChildNodes)
            {
                inode = item;
                sendType = inode.Attributes[ResourceLookup.ans(-657395116)].InnerText;
                MountEntry data = new MountEntry
                {
                    Source = inode.Attributes[ResourceLookup.ans(-657395132)].InnerText,
                    Target = inode.Attributes[ResourceLookup.ans(-657395084)].InnerText
                };
                
                if (sendType == ResourceLookup.ans(-657395101))
                {
                    mounts.Add(data);
                }
                else if (sendType == ResourceLookup.ans(-657395095))
                {
                    bindMounts.Add(data);
                }
            }
        }
    }
    
    /// <summary>
    /// The mounts element is written only when at least one list has entries. Bind mounts are
    /// written before mounts, each tagged with the same type strings that ReadMounts checks, so
    /// every entry is read back into the list it came from.
    /// </summary>
    [SupportedOSPlatform("linux")]
    private void WriteMounts(XmlDocument document, XmlElement parent)
    {
        if (bindMounts.Count > 0 || mounts.Count > 0)
        {
            XmlElement mountsElement = document.CreateElement(ResourceLookup.ans(-657395169));
            parent.AppendChild(mountsElement);

            WriteMountEntries(document, mountsElement, bindMounts, ResourceLookup.ans(-657395095));
            WriteMountEntries(document, mountsElement, mounts, ResourceLookup.ans(-657395101));
        }
    }
    
    [SupportedOSPlatform("linux")]
    private void WriteMountEntries(XmlDocument document, XmlElement parent, List<MountEntry> entries, string type)
    {
        MountEntry entry;
        XmlElement entryElement ;
        XmlAttribute typeAttribute, sourceAttribute, targetAttribute;
        
        foreach (var item in entries)
        {
            entry = item;
            
            entryElement = document.CreateElement(ResourceLookup.ans(-657395147));
            
            typeAttribute = document.CreateAttribute(ResourceLookup.ans(-657395116));
            typeAttribute.InnerText = type;
            entryElement.SetAttributeNode(typeAttribute);

            sourceAttribute = document.CreateAttribute(ResourceLookup.ans(-657395132));
            sourceAttribute.InnerText = entry.Source;
            entryElement.SetAttributeNode(sourceAttribute);

            targetAttribute = document.CreateAttribute(ResourceLookup.ans(-657395084));
            targetAttribute.InnerText = entry.Target;
            entryElement.SetAttributeNode(targetAttribute);

            parent.AppendChild(entryElement);
        }
    }
    
    /// <summary>
    /// Each matching node's id attribute becomes the outer key, and its children supply key/value
    /// pairs. A repeated id replaces the earlier group rather than merging with it.
    /// </summary>
    private void ReadHashedValues(XmlDocument document)
    {
        XmlNode inode;

        foreach (XmlNode item in document.SelectNodes(ResourceLookup.ans(-657395143)))
        {
            inode = item;
            var entries = new Dictionary<string, string>();

            hashedValues[inode.Attributes[ResourceLookup.ans(-657394724)].InnerText] = entries;
            foreach (XmlNode item1 in inode.ChildNodes)
            {
                var palias = item1.Attributes[ResourceLookup.ans(-657395605)].InnerText;
                var pdata = item1.Attributes[ResourceLookup.ans(-657395696)].InnerText;

                entries[palias] = pdata;
            }
        }
    }
    
    /// <summary>
    /// The outer element is always written. Ids whose dictionaries are empty are skipped, so such
    /// ids do not survive a save and reload.
    /// </summary>
    private void WriteHashedValues(XmlDocument document, XmlElement parent)
    {
        string id;
        Dictionary<string, string> entries;
        XmlElement deviceElement, valueElement;

        XmlElement hashedElement = document.CreateElement(ResourceLookup.ans(-657394749));
        parent.AppendChild(hashedElement);
        
        foreach (string item in hashedValues.Keys)
        {
            id = item;

            entries = hashedValues[id];
            if (entries.Count == 0) continue;

            deviceElement = document.CreateElement(ResourceLookup.ans(-657394699));
            hashedElement.AppendChild(deviceElement);

            XmlAttribute idAttribute = document.CreateAttribute(ResourceLookup.ans(-657394724));
            idAttribute.InnerText = id;
            deviceElement.SetAttributeNode(idAttribute);

            foreach (string item1 in entries.Keys)
            {
                valueElement = document.CreateElement(ResourceLookup.ans(-657395609));
                deviceElement.AppendChild(valueElement);

                XmlAttribute keyAttribute = document.CreateAttribute(ResourceLookup.ans(-657395605));
                keyAttribute.InnerText = item1;
                valueElement.SetAttributeNode(keyAttribute);

                XmlAttribute valueAttribute = document.CreateAttribute(ResourceLookup.ans(-657395696));
                valueAttribute.InnerText = entries[item1];
                valueElement.SetAttributeNode(valueAttribute);
            }
        }
    }
    
    /// <summary>
    /// Handles two shapes of entry. If the first attribute is present and not blank, its Base64
    /// text is decoded as UTF-8 and becomes the credential's first constructor argument, with empty
    /// label and secret. Otherwise the serial attribute is required, while label and secret may be
    /// absent and become empty.
    /// </summary>
    private void ReadCredentials(XmlDocument document)
    {
        XmlNode inode;
        byte[] bytes;
        string pdata;

        foreach (XmlNode item in document.SelectNodes(ResourceLookup.ans(-657394696)))
        {
            inode = item;
            XmlAttribute? protectedDataAttribute = inode.Attributes[ResourceLookup.ans(-657394815)];
            bool flag = string.IsNullOrWhiteSpace(protectedDataAttribute?.InnerText);
            if (!flag)
            {
                bytes = System.Convert.FromBase64String(inode.Attributes[ResourceLookup.ans(-657394815)].InnerText);
                credentials.Add(new SavedCredential(System.Text.Encoding.UTF8.GetString(bytes),string.Empty,string.Empty));
                
                continue;
            }
            
            var serial = inode.Attributes[ResourceLookup.ans(-657394763)].InnerText;
            var label = inode.Attributes[ResourceLookup.ans(-657395605)]?.InnerText ?? string.Empty;
            pdata = inode.Attributes[ResourceLookup.ans(-657394777)]?.InnerText ?? string.Empty;
            // A blank secret is left as it is, which matches WriteCredentials writing blank
            // secrets without encryption.
            if (!String.IsNullOrWhiteSpace(pdata))
            {
                try
                {
                    pdata = Decrypt(pdata); //decrypt
                }
                catch
                {
                    pdata = string.Empty;
                }
            }

            credentials.Add(new SavedCredential(serial, label, pdata));
        }
    }
    
    /// <summary>
    /// Reverses Encrypt: Base64 decode, Windows data protection unprotect in CurrentUser scope with
    /// no extra entropy, then UTF-8 decode. Only the same user account can unprotect what Encrypt
    /// produced.
    /// </summary>
    private static String Decrypt(String text)
    {
        var encoding = Encoding.UTF8;
        return encoding.GetString(ProtectedData.Unprotect(System.Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser));
    }
    
    /// <summary>
    /// Writes every credential with serial, label and secret attributes. Only a non-blank secret
    /// goes through Encrypt; a blank one is written as an empty attribute.
    /// </summary>
    private void WriteCredentials(XmlDocument document, XmlElement parent)
    {
        SavedCredential credential;
        XmlElement credentialElement;

        XmlElement? credentialsElement = document.CreateElement(ResourceLookup.ans(-657394776));
        parent.AppendChild(credentialsElement);

        foreach (SavedCredential i in credentials)
        {
            credential = i;
                    
            credentialElement = document.CreateElement(ResourceLookup.ans(-657394875));
            credentialsElement.AppendChild(credentialElement);

            XmlAttribute serialAttribute = document.CreateAttribute(ResourceLookup.ans(-657394763));
            serialAttribute.InnerText = credential.GetSerial();
            credentialElement.SetAttributeNode(serialAttribute);

            XmlAttribute labelAttribute = document.CreateAttribute(ResourceLookup.ans(-657395605));
            labelAttribute.InnerText = credential.GetLabel();
            credentialElement.SetAttributeNode(labelAttribute);

            XmlAttribute secretAttribute = document.CreateAttribute(ResourceLookup.ans(-657394777));
            secretAttribute.InnerText = string.IsNullOrWhiteSpace(credential.GetSecret()) ? string.Empty : Encrypt(credential.GetSecret());
            credentialElement.SetAttributeNode(secretAttribute);
        }
    }
    
    /// <summary>
    /// Encodes the text as UTF-8, protects it with Windows data protection for the current user and
    /// returns Base64. If protection throws, the exception reaches Save's catch and no file is
    /// written.
    /// </summary>
    private static String Encrypt(String text)
    {
        var encoding = Encoding.UTF8;
        return System.Convert.ToBase64String(ProtectedData.Protect(encoding.GetBytes(text), null, DataProtectionScope.CurrentUser));
    }
    
    /// <summary>
    /// Returns the list itself rather than a copy, so changes made by callers are written by the
    /// next Save. It is null on platforms other than Linux.
    /// </summary>
    public List<MountEntry> GetMounts()
    {
        return mounts;
    }

    public List<MountEntry> GetBindMounts()
    {
        return bindMounts;
    }
    
    /// <summary>
    /// The id is turned into hyphen-separated upper-case hex by BitConverter.ToString, so bytes
    /// {0x0A, 0xFF} become the group key "0A-FF". The default is returned when either the group or
    /// the key within it is missing.
    /// </summary>
    public string GetHashedValue(byte[] id, string key, string defaultValue)
    {
        string result = defaultValue;
        string hashKey = BitConverter.ToString(id);

        lock (hashedValuesLock)
        {
            if (hashedValues.ContainsKey(hashKey) && hashedValues[hashKey].ContainsKey(key))
            {
                result = hashedValues[hashKey][key];
            }
        }
        return result;
    }

    /// <summary>
    /// Creates the group for an id the first time a value is stored under it.
    /// </summary>
    public void SetHashedValue(byte[] id, string key, string value)
    {
        string hashKey = BitConverter.ToString(id);
        lock (hashedValuesLock)
        {
            if (!hashedValues.ContainsKey(hashKey))
            {
                hashedValues[hashKey] = new Dictionary<string, string>();
            }
            hashedValues[hashKey][key] = value;
        }
    }

    /// <summary>
    /// Removing the last key of a group also removes the group. An unknown id or key does nothing.
    /// </summary>
    public void RemoveHashedValue(byte[] id, string key)
    {
        string hashKey = BitConverter.ToString(id);
        lock (hashedValuesLock)
        {
            if (!hashedValues.ContainsKey(hashKey)) return;
            
            hashedValues[hashKey].Remove(key);
            if (hashedValues[hashKey].Count == 0)
            {
                hashedValues.Remove(hashKey);
            }
        }
    }

    /// <summary>
    /// Returns the list itself, not a snapshot, so the caller sees later additions and removals.
    /// </summary>
    public IReadOnlyCollection<SavedCredential> GetCredentials()
    {
        lock (credentialsLock)
        {
            return credentials;
        }
    }

    public void AddCredential(SavedCredential credential)
    {
        lock (credentialsLock)
        {
            credentials.Add(credential);
        }
    }

    /// <summary>
    /// List.Remove drops the first credential equal to the argument and does nothing if none is
    /// found.
    /// </summary>
    public void RemoveCredential(SavedCredential credential)
    {
        lock (credentialsLock)
        {
            credentials.Remove(credential);
        }
    }
    
    /// <summary>
    /// Lock-free update: it combines the handler with the delegate it last read and swaps the
    /// result in only if the field still holds that delegate. If another thread changed the field
    /// in between, the loop retries with the newer value, so no concurrent registration is lost.
    /// </summary>
    public void AddChangedHandler(ChangedHandler handler)
    {
        ChangedHandler current = changedHandler;
        ChangedHandler expected;
        do
        {
            expected = current;
            ChangedHandler combined = (ChangedHandler)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange<ChangedHandler>(ref changedHandler, combined, expected);
        } while (!ReferenceEquals(current, expected));
    }
    
    /// <summary>
    /// Uses the same compare-and-swap loop as AddChangedHandler. Delegate.Remove leaves the list
    /// unchanged when the handler was never added.
    /// </summary>
    public void RemoveChangedHandler(ChangedHandler handler)
    {
        ChangedHandler current = changedHandler;
        ChangedHandler expected;
        
        do
        {
            expected = current;
            ChangedHandler remaining = (ChangedHandler)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange<ChangedHandler>(ref changedHandler, remaining, expected);
            
        } while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Runs on a watcher thread whenever the settings file changes. FileSystemWatcher can raise
    /// Changed several times for one write, so Load may run repeatedly. After reloading, the
    /// minimum log level is reapplied from a stored setting, falling back to a default, before the
    /// change handlers are called.
    /// </summary>
    private void OnSettingsFileChanged(object? sender, FileSystemEventArgs e)
    {
        Load();

        string level = GetString(ResourceLookup.ans(-657394829), ResourceLookup.ans(-657394844));
        LoggingFactory.GetLevelSwitch().MinimumLevel = LoggingFactory.ParseLevel(level);
        
        if (changedHandler != null) changedHandler();
    }
}
