/*
 * Keeps the application's settings in memory and stores them as one XML file in the per-user local
 * application data folder. The file holds scalar key/value entries, path rules on Linux only,
 * per-digest user/value maps and connection credentials. GetInstance creates the single instance
 * and runs Load before publishing it. Load refills each collection under that collection's own
 * lock. Save pauses the file watcher, builds a new document from memory and rewrites the whole
 * file. Setters change only memory until Save runs. An outside edit to the file makes the watcher
 * reload, reapply the log level and notify the handlers registered through AddChangeHandler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Serilog;

/// <summary>
/// This class is the main configuration class of the application. All configuration is read and written
/// through the singleton ConfigStore instance.
/// </summary>
internal sealed class ConfigStore
{
    /// <summary>
    /// Path of the configuration file for this application.
    /// </summary>
    private string mFileName;
    /// <summary>
    /// Set only by ReadCommonSection during Load; SetScaleFactor changes the in-memory value alone.
    /// </summary>
    private float mScaleFactor;

    /// <summary>
    /// Public and filled from outside this class; IsAllowed is the only member here that reads it.
    /// </summary>
    public string[] allowedNames;
    /// <summary>
    /// Empty string means the folder has not been resolved yet; EnsureAppDataFolder fills it once
    /// and then returns the cached path.
    /// </summary>
    private string mAppDataFolder = string.Empty;
    private readonly object mConfigurationLock = new object();
    /// <summary>
    /// Scalar settings by key, guarded by mConfigurationLock; Load clears and refills it, and Save
    /// writes all of it.
    /// </summary>
    private Dictionary<string, string> mConfiguration;

    // Rule management fields
    private List<ConfigStore.PathRule> mAllowedRules;

    /// <summary>
    /// Both rule lists are created only on Linux, so on other platforms they and their getters stay
    /// null.
    /// </summary>
    private List<ConfigStore.PathRule> mBlockedRules;

    private readonly object mScopedValuesLock = new object();
    /// <summary>
    /// Outer key is a digest rendered as hyphen-separated hex; the inner map goes from user to
    /// stored value. Guarded by mScopedValuesLock.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> mScopedValues;

    // Credential management fields
    private readonly object mCredentialsLock = new object();
    /// <summary>
    /// Guarded by mCredentialsLock; readers outside the class get copies through GetCredentials.
    /// </summary>
    private readonly List<ConnectionCredential> mCredentials;

    #region Thread safe singleton code, do not modify

    private static readonly object mInitalizeLock = new object();
    /// <summary>
    /// Volatile, so a thread that skips the lock still sees a fully constructed and loaded instance
    /// once the field is non-null.
    /// </summary>
    private static volatile ConfigStore mInstance = null;

    /// <summary>
    /// Double-checked locking: Load runs before the instance is assigned, so callers never get an
    /// object whose settings are not yet read.
    /// </summary>
    public static ConfigStore GetInstance()
    {
        if (mInstance == null)
        {
            lock (mInitalizeLock)
            {
                if (mInstance == null)
                {
                    ConfigStore instance = new ConfigStore();
                    instance.Load();
                    mInstance = instance;
                }
            }
        }
        return mInstance;
    }

    public string GetConfigFilePath()
    {
        return mFileName;
    }

    public void SetConfigFilePath(string value)
    {
        mFileName = value;
    }

    public float GetScaleFactor()
    {
        return mScaleFactor;
    }

    public void SetScaleFactor(float value)
    {
        mScaleFactor = value;
    }

    #endregion      // Thread safe singleton code, do not modify
    /// <summary>
    /// Watches the configuration file itself; Save turns its events off while writing so the
    /// program's own write does not trigger a reload.
    /// </summary>
    private readonly FileSystemWatcher mConfigurationWatcher;

    internal delegate void ConfigChangedHandler();

    /// <summary>
    /// Multicast delegate invoked after each watcher-driven reload; it is changed only through the
    /// compare-exchange loops in AddChangeHandler and RemoveChangeHandler.
    /// </summary>
    private ConfigChangedHandler onConfigurationUpdated;


    private ConfigStore()
    {
        // GetRootFolder creates the app data directory if needed, so the folder exists before the
        // FileSystemWatcher below is built on it.
        SetConfigFilePath(Path.Combine(GetRootFolder(), StringDecoder.GetString(1375933967)));
        mConfiguration = new Dictionary<string, string>();

        if (OperatingSystem.IsLinux())
        {
            mAllowedRules = new List<PathRule>();
            mBlockedRules = new List<PathRule>();
        }
        mScopedValues = new Dictionary<string, Dictionary<string, string>>();
        // Initialize credential collections
        mCredentials = new List<ConnectionCredential>();
        mConfigurationWatcher = new FileSystemWatcher(GetRootFolder(), StringDecoder.GetString(1375933967));
        mConfigurationWatcher.EnableRaisingEvents = true;
        // Runs on a watcher thread for each change event: reload, then read the log level key
        // (with a decoded default) and push it into the shared level switch, then notify
        // subscribers.
        mConfigurationWatcher.Changed += new FileSystemEventHandler((sender, args) => {
            Load();
            string level = GetString(StringDecoder.GetString(1375933677), StringDecoder.GetString(1375933692));
            LogConfiguration.GetLevelSwitch().MinimumLevel = LogConfiguration.ParseLevel(level);
            onConfigurationUpdated?.Invoke();
        });
    }

    /// <summary>
    /// Exact ordinal string comparison over the array; a null array or a value not in it gives
    /// false.
    /// </summary>
    public bool IsAllowed(string value)
    {
        if (allowedNames != null)
        {
            foreach (string item in allowedNames)
            {
                if (item == value)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Resolves LocalApplicationData plus the branded relative path and creates the directory when
    /// it is missing. The result is cached in mAppDataFolder, so later calls touch neither the
    /// environment nor the disk.
    /// </summary>
    public string EnsureAppDataFolder()
    {
        if (mAppDataFolder == string.Empty)
        {
            string baseDataFolder = string.Empty;
            baseDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    BrandingResources.AppResources.RelativeApplicationDataPath);
            if (!string.IsNullOrEmpty(baseDataFolder))
            {
                if (!Directory.Exists(baseDataFolder))
                {
                    Directory.CreateDirectory(baseDataFolder);
                }
            }
            mAppDataFolder = baseDataFolder;
        }
        return mAppDataFolder;
    }

    /// <summary>
    /// Same cached folder as GetBaseFolder; both exist as separate entry points that share
    /// EnsureAppDataFolder.
    /// </summary>
    public string GetRootFolder()
    {
        return EnsureAppDataFolder();
    }

    public string GetBaseFolder()
    {
        return EnsureAppDataFolder();
    }


    public string GetInstallFolder()
    {
        return PlatformHelper.GetBaseDirectory();
    }

    public bool HasKey(string key)
    {
        return mConfiguration.ContainsKey(key);
    }

    /// <summary>
    /// Returns defaultValue both when the key is absent and when the stored text is not an integer,
    /// so a stored "abc" with default 5 yields 5, while "42" yields 42.
    /// </summary>
    public int GetInt(string key, int defaultValue)
    {
        lock (mConfigurationLock)
        {
            if (!mConfiguration.TryGetValue(key, out string value))
                return defaultValue;

            if (!int.TryParse(value, out int result))
                return defaultValue;

            return result;
        }
    }

    public string GetString(string key, string defaultValue)
    {
        lock (mConfigurationLock)
        {
            if (mConfiguration.TryGetValue(key, out string storedValue))
                return storedValue;
            return defaultValue;
        }
    }

    /// <summary>
    /// Converts the stored text with the TypeDescriptor converter for T. A missing key or any
    /// conversion error yields default(T), for example 0 for GetValue&lt;int&gt; on a missing key.
    /// </summary>
    public T GetValue<T>(string key)
    {
        try
        {
            lock (mConfigurationLock)
            {
                if (mConfiguration.TryGetValue(key, out string storedValue))
                    return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(storedValue);
            }
        }
        catch { }
        return default(T);
    }

    /// <summary>
    /// Same conversion as GetValue, but with the caller's fallback for a missing key or a failed
    /// conversion.
    /// </summary>
    public T GetValueOrDefault<T>(string key, T defaultValue)
    {
        try
        {
            lock (mConfigurationLock)
            {
                if (mConfiguration.TryGetValue(key, out string storedValue))
                    return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(storedValue);
            }
        }
        catch { }
        return defaultValue;
    }

    /// <summary>
    /// Stored as Base64 text through SetString; an absent or empty entry gives an empty array
    /// rather than null.
    /// </summary>
    public byte[] GetBytes(string key)
    {
        string value = GetString(key, String.Empty);
        if (String.IsNullOrEmpty(value))
            return System.Array.Empty<byte>();
        return Convert.FromBase64String(value);
    }

    public void SetBytes(string key, byte[] value)
    {
        SetString(key, Convert.ToBase64String(value));
    }

    /// <summary>
    /// Passing null deletes the key instead of storing it, so a later GetString returns the
    /// caller's default.
    /// </summary>
    public void SetString(string key, string value)
    {
        lock (mConfigurationLock)
        {
            if (value == null)
            {
                mConfiguration.Remove(key);
                return;
            }
            mConfiguration[key] = value;
        }
    }

    /// <summary>
    /// A missing file leaves every in-memory collection as it was. Any exception, such as a missing
    /// common node or a required attribute, is logged and ends Load at that point; sections not yet
    /// reached keep their earlier contents.
    /// </summary>
    public void Load()
    {
        try
        {
            // Check if file exists before processing
            if (!File.Exists(GetConfigFilePath()))
                return;

            // Process configuration file
            XmlDocument document = LoadConfigurationDocument();
            // Parsed before any collection is cleared, so a failure here leaves all earlier
            // settings intact.
            ReadCommonSection(document);

            lock (mConfigurationLock)
            {
                mConfiguration.Clear();
                ReadConfigurationEntries(document);
            }

            // The rule lists exist only on Linux, so reading rules elsewhere would hit null lists.
            if (OperatingSystem.IsLinux())
            {
                ReadRules(document);
            }

            lock (mScopedValuesLock)
            {
                mScopedValues.Clear();
                ReadScopedValues(document);
            }

            lock (mCredentialsLock)
            {
                mCredentials.Clear();
                ReadCredentials(document);
            }
        }
        catch (Exception e)
        {
            Log.Logger.Error(e, StringDecoder.GetString(1375933980));
        }
    }

    /// <summary>
    /// Builds the document from scratch: common section, scalar entries, rules on Linux, scoped
    /// values, credentials, then a processing instruction placed in front. Each section is written
    /// under its collection's lock, so one section is never half updated. Failures are logged, and
    /// the watcher is turned back on either way.
    /// </summary>
    public void Save()
    {
        PauseFileModificationEvents();
        try
        {
            // Create a new XmlDocument instance to avoid issues with shared state
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(StringDecoder.GetString(1375934364));
            document.AppendChild(root);

            // Write each configuration section
            WriteCommonSection(document, root);

            lock (mConfigurationLock)
            {
                WriteConfigurationEntries(document, root);
            }

            if (OperatingSystem.IsLinux())
            {
                WriteRules(document, root);
            }
            lock (mScopedValuesLock)
            {
                WriteScopedValues(document, root);
            }

            // Write login credentials
            lock (mCredentialsLock)
            {
                WriteCredentials(document, root);
            }

            // Add processing instruction at the top of the document
            XmlProcessingInstruction newPI =
                document.CreateProcessingInstruction(StringDecoder.GetString(1375934369), StringDecoder.GetString(1375934391));
            // Inserted before the first child after the body is built, so it ends up at the very
            // top of the file.
            document.InsertBefore(newPI, document.ChildNodes[0]);

            // Save the file with proper synchronization
            WriteConfigurationDocument(document);
        }
        catch (Exception e)
        {
            Log.Logger.Error(e, StringDecoder.GetString(1375934156));
        }

        ResumeFileModificationEvents();
    }

    /// <summary>
    /// Loads the current file first, so the import merges into present settings rather than into an
    /// empty store.
    /// </summary>
    public void ImportLegacyFile()
    {
        Load();
        string legacyFile = Path.Combine(PlatformHelper.GetBaseDirectory(),
            StringDecoder.GetString(1375934204), StringDecoder.GetString(1375934090), StringDecoder.GetString(1375934108));
        if (!File.Exists(legacyFile))
            return;

        ImportFile(legacyFile);
    }

    /// <summary>
    /// Merges only scalar entries from inputFile: imported keys overwrite current ones with the
    /// same name, and all other keys stay. Save runs in the finally block, so the file is rewritten
    /// from memory even when the import fails to parse.
    /// </summary>
    public void ImportFile(string inputFile)
    {
        try
        {
            XmlDocument newDocument = new XmlDocument();
            newDocument.Load(inputFile);
            Dictionary<string, string> newConfiguration = new Dictionary<string, string>();

            // migrate scalar settings
            ReadConfigurationEntries(newDocument, newConfiguration);

            // Copy the first setting to the second one if only the first is available
            if (newConfiguration.ContainsKey(StringDecoder.GetString(1375934135))
                && !newConfiguration.ContainsKey(StringDecoder.GetString(1375933763)))
            {
                // Only fills the second key when the source file lacked it; an explicit value for
                // the second key is kept.
                newConfiguration[StringDecoder.GetString(1375933763)] = newConfiguration[StringDecoder.GetString(1375934135)];
            }

            // Configuration must be stored all at once to avoid multiple rewrites
            lock (mConfigurationLock)
            {
                // Applied in one pass under the lock, so readers see either none or all of the
                // imported keys.
                foreach (KeyValuePair<string, string> keyValue in newConfiguration)
                {
                    mConfiguration[keyValue.Key] = keyValue.Value;
                }
            }
        }
        catch (Exception e)
        {
            Log.Logger.Error(e, StringDecoder.GetString(1375933788));
        }
        finally
        {
            Save();
        }
    }

    private void PauseFileModificationEvents()
    {
        mConfigurationWatcher.EnableRaisingEvents = false;
    }

    private void ResumeFileModificationEvents()
    {
        mConfigurationWatcher.EnableRaisingEvents = true;
    }

    private void ReadCommonSection(XmlDocument document)
    {
        XmlNodeList commonNodes = document.SelectNodes(StringDecoder.GetString(1375933716));
        // Takes the first matching node and parses it with the invariant culture, so "1.25" reads
        // as 1.25 whatever the user's locale; no matching node makes the index return null and
        // throws.
        SetScaleFactor(float.Parse(commonNodes[0].InnerText, CultureInfo.InvariantCulture.NumberFormat));
    }

    private void WriteCommonSection(XmlDocument document, XmlElement root)
    {
        XmlElement element = document.CreateElement(StringDecoder.GetString(1375934032));
        element.InnerText = StringDecoder.GetString(1375934050);
        root.AppendChild(element);
    }

    private void ReadConfigurationEntries(XmlDocument document)
    {
        ReadConfigurationEntries(document, mConfiguration);
    }

    /// <summary>
    /// Visits every matching container node, but only its child elements with the entry name.
    /// Comments and other elements are skipped. A repeated key keeps the last value read, and an
    /// entry missing either attribute throws.
    /// </summary>
    private void ReadConfigurationEntries(XmlDocument document, Dictionary<string, string> configuration)
    {
        foreach (XmlNode node in document.SelectNodes(StringDecoder.GetString(1375934436)))
        {
            foreach (XmlNode entry in node.ChildNodes)
            {
                if (entry is XmlElement element)
                {
                    if (element.Name != StringDecoder.GetString(1375934449))
                        continue;

                    string key = entry.Attributes[StringDecoder.GetString(1375934341)].InnerText;
                    string value = entry.Attributes[StringDecoder.GetString(1375934344)].InnerText;

                    configuration[key] = value;
                }
            }
        }
    }
    /// <summary>
    /// Called from Save while mConfigurationLock is held, so the key set cannot change during the
    /// loop.
    /// </summary>
    private void WriteConfigurationEntries(XmlDocument document, XmlElement root)
    {
        string key;
        XmlElement element = document.CreateElement(StringDecoder.GetString(1375934056));
        root.AppendChild(element);

        foreach (string item in mConfiguration.Keys)
        {
            key = item;
            XmlElement newElement = document.CreateElement(StringDecoder.GetString(1375934449));
            element.AppendChild(newElement);
            XmlAttribute newAttribute = document.CreateAttribute(StringDecoder.GetString(1375934341));
            newAttribute.InnerText = key;
            newElement.SetAttributeNode(newAttribute);
            newAttribute = document.CreateAttribute(StringDecoder.GetString(1375934344));
            newAttribute.InnerText = mConfiguration[key];
            newElement.SetAttributeNode(newAttribute);
        }
    }
    /// <summary>
    /// Up to four attempts. After failures 1 to 3 it sleeps 100, 200 and 300 ms, and a fourth
    /// failure is rethrown to Save, which logs it. FileMode.Create truncates the existing file, and
    /// FileShare.None keeps other openers out during the write.
    /// </summary>
    private void WriteConfigurationDocument(XmlDocument document)
    {
        // Try multiple times in case file is locked temporarily
        for (int attempt = 0; attempt < 4; attempt++)
        {
            try
            {
                using (FileStream stream = new FileStream(
                    GetConfigFilePath(),
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.None,
                    bufferSize: 2048,
                    FileOptions.WriteThrough))
                {
                    document.Save(stream);
                }

                break; // Success - exit loop
            }
            catch
            {
                if (attempt >= 3)
                    throw; // Last attempt - rethrow

                // Wait progressively longer between attempts
                System.Threading.Thread.Sleep(100 * (attempt + 1));
            }
        }
    }

    /// <summary>
    /// Loads the configuration document with retry logic
    /// </summary>
    /// <returns>The loaded XmlDocument</returns>
    private XmlDocument LoadConfigurationDocument()
    {
        // Same schedule as the writer: four attempts with 100, 200 and 300 ms pauses, then the
        // last error propagates to Load. DTD processing is prohibited and no resolver is set, so
        // the reader fetches no external entities.
        for (int attempt = 0; attempt < 4; attempt++)
        {
            try
            {
                // Open with FileShare.Read to allow other processes to read
                using (FileStream stream = File.Open(GetConfigFilePath(), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Use secure settings for XML reading
                    XmlReaderSettings settings = new XmlReaderSettings
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null
                    };

                    XmlReader xmlReader = XmlReader.Create(stream, settings);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(xmlReader);

                    return doc; // Success
                }
            }
            catch
            {
                // Wait progressively longer between attempts
                if (attempt < 3)
                {
                    System.Threading.Thread.Sleep(100 * (attempt + 1));
                    continue;
                }
                throw; // Rethrow if all attempts fail
            }
        }
        // Each iteration either returns or, on its last attempt, throws, so this line is not
        // reached in practice.
        return null;
    }

    /// <summary>
    /// Parses the path rule sections
    /// </summary>
    /// <param name="document">The XML document</param>
    [System.Runtime.Versioning.SupportedOSPlatform("linux")]
    private void ReadRules(XmlDocument document)
    {
        // Clear existing collections first
        mAllowedRules.Clear();
        mBlockedRules.Clear();

        // Each child of a rules node becomes a PathRule. Its type attribute decides the list; a
        // type matching neither list value is read and then dropped.
        foreach (XmlNode node in document.SelectNodes(StringDecoder.GetString(1375933742)))
        {
            foreach (XmlNode setting in node.ChildNodes)
            {
                string type = setting.Attributes[StringDecoder.GetString(1375933900)].InnerText;

                PathRule rule = new()
                {
                    Pattern = setting.Attributes[StringDecoder.GetString(1375933916)].InnerText,
                    Target = setting.Attributes[StringDecoder.GetString(1375933932)].InnerText
                };

                if (type == StringDecoder.GetString(1375933949))
                {
                    mAllowedRules.Add(rule);
                }
                else if (type == StringDecoder.GetString(1375933827))
                {
                    mBlockedRules.Add(rule);
                }
            }
        }
    }

    /// <summary>
    /// Parses the per-device credential sections
    /// </summary>
    /// <param name="document">The XML document</param>
    private void ReadScopedValues(XmlDocument document)
    {
        // One map per device node, keyed by the node's digest attribute. A later node with the
        // same digest replaces the earlier map.
        foreach (XmlNode deviceNode in document.SelectNodes(StringDecoder.GetString(1375933875)))
        {
            Dictionary<string, string> credentialsDictionary = new Dictionary<string, string>();
            string digestText = deviceNode.Attributes[StringDecoder.GetString(1375933524)].InnerText;
            mScopedValues[digestText] = credentialsDictionary;
            foreach (XmlNode credentialNode in deviceNode.ChildNodes)
            {
                string webUserName = credentialNode.Attributes[StringDecoder.GetString(1375934341)].InnerText;
                string webPassword = credentialNode.Attributes[StringDecoder.GetString(1375934344)].InnerText;
                credentialsDictionary[webUserName] = webPassword;
            }
        }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("linux")]
    private void WriteRules(XmlDocument document, XmlElement root)
    {
        // The rules container is written only when at least one rule exists, so an empty rule set
        // leaves no element in the file.
        if (mBlockedRules.Count > 0 || mAllowedRules.Count > 0)
        {
            XmlElement rulesNode = document.CreateElement(StringDecoder.GetString(1375933833));
            root.AppendChild(rulesNode);

            // Blocked rules are written before allowed ones; on read the type attribute, not the
            // order, decides which list a rule goes to.
            WriteRules(document, rulesNode, mBlockedRules, StringDecoder.GetString(1375933827));
            WriteRules(document, rulesNode, mAllowedRules, StringDecoder.GetString(1375933949));
        }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("linux")]
    private void WriteRules(XmlDocument document, XmlElement rulesNode,
        List<PathRule> ruleCollection, string tokenType)
    {
        foreach (PathRule rule in ruleCollection)
        {
            XmlElement ruleNode = document.CreateElement(StringDecoder.GetString(1375933871));
            XmlAttribute typeAttribute = document.CreateAttribute(StringDecoder.GetString(1375933900));
            typeAttribute.InnerText = tokenType;
            ruleNode.SetAttributeNode(typeAttribute);

            XmlAttribute patternAttribute = document.CreateAttribute(StringDecoder.GetString(1375933916));
            patternAttribute.InnerText = rule.Pattern;
            ruleNode.SetAttributeNode(patternAttribute);

            XmlAttribute targetAttribute = document.CreateAttribute(StringDecoder.GetString(1375933932));
            targetAttribute.InnerText = rule.Target;
            ruleNode.SetAttributeNode(targetAttribute);

            rulesNode.AppendChild(ruleNode);
        }
    }
    /// <summary>
    /// Always writes the container element, but skips digests whose inner map is empty, so such
    /// entries disappear after the next save and load.
    /// </summary>
    private void WriteScopedValues(XmlDocument document, XmlElement root)
    {
        string digestKey;
        XmlElement digestNode = document.CreateElement(StringDecoder.GetString(1375933533));
        root.AppendChild(digestNode);

        foreach (string digestValue in mScopedValues.Keys)
        {
            digestKey = digestValue;
            Dictionary<string, string> credentialsDictionary = mScopedValues[digestKey];
            if (credentialsDictionary.Count == 0)
                continue;

            XmlElement credentialElement = document.CreateElement(StringDecoder.GetString(1375933551));
            digestNode.AppendChild(credentialElement);
            XmlAttribute credentialAttribute = document.CreateAttribute(StringDecoder.GetString(1375933524));
            credentialAttribute.InnerText = digestKey;
            credentialElement.SetAttributeNode(credentialAttribute);

            foreach (string credentialKey in credentialsDictionary.Keys)
            {
                XmlElement credentialsNode = document.CreateElement(StringDecoder.GetString(1375934449));
                credentialElement.AppendChild(credentialsNode);

                XmlAttribute userAttribute = document.CreateAttribute(StringDecoder.GetString(1375934341));
                userAttribute.InnerText = credentialKey;
                credentialsNode.SetAttributeNode(userAttribute);

                XmlAttribute passwordAttribute = document.CreateAttribute(StringDecoder.GetString(1375934344));
                passwordAttribute.InnerText = credentialsDictionary[credentialKey];
                credentialsNode.SetAttributeNode(passwordAttribute);
            }
        }
    }


    /// <summary>
    /// Two stored forms are accepted. A non-blank legacy attribute holds Base64 UTF-8 text that
    /// becomes the address, with empty name and password. Otherwise the address attribute is
    /// required, while name and password are optional and default to empty.
    /// </summary>
    private void ReadCredentials(XmlDocument document)
    {
        foreach (XmlNode loginNode in document.SelectNodes(StringDecoder.GetString(1375933552)))
        {
            XmlAttribute legacyAttribute = loginNode.Attributes[StringDecoder.GetString(1375933467)];
            string legacyValue = legacyAttribute?.InnerText;
            if (!string.IsNullOrWhiteSpace(legacyValue))
            {
                byte[] loginInfoData = Convert.FromBase64String(loginNode.Attributes[StringDecoder.GetString(1375933467)].InnerText);

                mCredentials.Add(
                    new ConnectionCredential(Encoding.UTF8.GetString(loginInfoData), string.Empty, string.Empty));
                continue;
            }

            string address = loginNode.Attributes[StringDecoder.GetString(1375933487)].InnerText;
            string name = loginNode.Attributes[StringDecoder.GetString(1375934341)]?.InnerText ?? string.Empty;
            string password = loginNode.Attributes[StringDecoder.GetString(1375933489)]?.InnerText ?? string.Empty;
            // A password that cannot be decrypted, for example one protected under a different
            // Windows user account, is turned into an empty string rather than failing the whole
            // load.
            if (!string.IsNullOrWhiteSpace(password))
            {
                try
                {
                    password = DecryptString(password);
                }
                catch
                {
                    password = string.Empty;
                }
            }

            mCredentials.Add(new ConnectionCredential(address, name, password));
        }
    }
    /// <summary>
    /// Every credential is written in the address/name/password form, so entries read from the
    /// legacy attribute are stored in the new form on the next Save.
    /// </summary>
    private void WriteCredentials(XmlDocument document, XmlElement root)
    {
        XmlElement loginsNode = document.CreateElement(StringDecoder.GetString(1375933632));
        root.AppendChild(loginsNode);

        foreach (ConnectionCredential login in mCredentials)
        {
            XmlElement loginNode = document.CreateElement(StringDecoder.GetString(1375933663));
            loginsNode.AppendChild(loginNode);

            XmlAttribute addressAttribute = document.CreateAttribute(StringDecoder.GetString(1375933487));
            addressAttribute.InnerText = login.Address;
            loginNode.SetAttributeNode(addressAttribute);

            XmlAttribute nameAttribute = document.CreateAttribute(StringDecoder.GetString(1375934341));
            nameAttribute.InnerText = login.Name;
            loginNode.SetAttributeNode(nameAttribute);

            XmlAttribute passwordAttribute = document.CreateAttribute(StringDecoder.GetString(1375933489));
            // Blank or whitespace-only passwords are written as empty text and never encrypted;
            // ReadCredentials then skips decryption for them.
            passwordAttribute.InnerText = string.IsNullOrWhiteSpace(login.Password) ? string.Empty : EncryptString(login.Password);
            loginNode.SetAttributeNode(passwordAttribute);
        }
    }

    /// <summary>
    /// Encrypts a string using the current user's DPAPI
    /// </summary>
    private static string EncryptString(string str)
    {
        Encoding enc = Encoding.UTF8;
        // UTF-8 bytes protected with DPAPI in current-user scope and no extra entropy, then
        // Base64-encoded so the result fits in an XML attribute.
        return Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(enc.GetBytes(str), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
    }

    /// <summary>
    /// Decrypts a string using the current user's DPAPI
    /// </summary>
    private static string DecryptString(string str)
    {
        Encoding enc = Encoding.UTF8;
        // Reverses EncryptString step by step; malformed Base64 or data protected for another user
        // throws, and ReadCredentials catches that.
        return enc.GetString(System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(str), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
    }


    /// <summary>
    /// Returns the live list, not a copy, so changes a caller makes are what the next Save writes.
    /// Null on platforms other than Linux.
    /// </summary>
    public List<PathRule> GetAllowedRules()
    {
        return mAllowedRules;
    }

    public List<PathRule> GetBlockedRules()
    {
        return mBlockedRules;
    }

    /// <summary>
    /// Returns the stored value for this digest and user when one exists, otherwise the password
    /// argument unchanged. The key format matches what ReadScopedValues loads from the file.
    /// </summary>
    public string GetScopedValue(byte[] digest, string user, string password)
    {
        string existingPassword = password;

        // BitConverter renders bytes as uppercase hex pairs joined by hyphens, so { 0x0A, 0xFF }
        // becomes "0A-FF".
        string digestKey = BitConverter.ToString(digest);
        lock (mScopedValuesLock)
        {
            if (mScopedValues.TryGetValue(digestKey, out Dictionary<string, string> credentials) &&
                credentials.TryGetValue(user, out string storedPassword))
            {
                existingPassword = storedPassword;
            }
        }

        return existingPassword;
    }

    public void SetScopedValue(byte[] digest, string user, string password)
    {
        string digestKey = BitConverter.ToString(digest);

        lock (mScopedValuesLock)
        {
            // The inner map is created on first use, so callers need not register a digest before
            // storing a user under it.
            if (!mScopedValues.ContainsKey(digestKey))
            {
                mScopedValues[digestKey] = new Dictionary<string, string>();
            }

            mScopedValues[digestKey][user] = password;
        }
    }

    public void RemoveScopedValue(byte[] digest, string user)
    {
        string digestKey = BitConverter.ToString(digest);

        lock (mScopedValuesLock)
        {
            if (!mScopedValues.ContainsKey(digestKey))
            {
                return;
            }

            mScopedValues[digestKey].Remove(user);

            // Drops a digest once its last user is removed, so no empty inner maps build up in
            // memory.
            if (mScopedValues[digestKey].Count == 0)
            {
                mScopedValues.Remove(digestKey);
            }
        }
    }

    public IReadOnlyCollection<ConnectionCredential> GetCredentials()
    {
        lock (mCredentialsLock)
        {
            // Callers get a copy taken under the lock, so later changes by Load or AddCredential
            // do not affect their iteration.
            return mCredentials.ToArray();
        }
    }

    /// <summary>
    /// No duplicate check: adding an equal credential twice stores two entries, and both are
    /// written on Save.
    /// </summary>
    public void AddCredential(ConnectionCredential login)
    {
        lock (mCredentialsLock)
        {
            mCredentials.Add(login);
        }
    }

    /// <summary>
    /// List.Remove deletes only the first entry that compares equal and does nothing when none
    /// does.
    /// </summary>
    public void RemoveCredential(ConnectionCredential login)
    {
        lock (mCredentialsLock)
        {
            mCredentials.Remove(login);
        }
    }

    /// <summary>
    /// Lock-free add: combine with the handler last seen, then publish only if the field still
    /// holds that value; if another thread changed it in between, retry with the newer value.
    /// </summary>
    public void AddChangeHandler(ConfigChangedHandler handler)
    {
        ConfigChangedHandler existingHandler = onConfigurationUpdated;
        ConfigChangedHandler wasHandler;
        do
        {
            wasHandler = existingHandler;
            ConfigChangedHandler newHandler
                = (ConfigChangedHandler)Delegate.Combine(wasHandler, handler);
            existingHandler = System.Threading.Interlocked.CompareExchange(ref onConfigurationUpdated, newHandler, wasHandler);
        }
        while (existingHandler != wasHandler);
    }

    /// <summary>
    /// Same compare-exchange loop as AddChangeHandler; removing a handler that is not registered
    /// leaves the delegate unchanged.
    /// </summary>
    public void RemoveChangeHandler(ConfigChangedHandler handler)
    {
        ConfigChangedHandler existingHandler = onConfigurationUpdated;
        ConfigChangedHandler wasHandler;
        do
        {
            wasHandler = existingHandler;
            ConfigChangedHandler newHandler
                = (ConfigChangedHandler)Delegate.Remove(wasHandler, handler);
            existingHandler = System.Threading.Interlocked.CompareExchange(ref onConfigurationUpdated, newHandler, wasHandler);
        }
        while (existingHandler != wasHandler);
    }


    /// <summary>
    /// A value type, so entries taken from the rule lists are copies; changing one requires storing
    /// it back into the list.
    /// </summary>
    internal struct PathRule
    {
        public string Pattern;
        public string Target;
    }
}
