/*
 * Collects WPF binding converters, small data holders and the service that chooses the UI culture.
 * LanguageService.SetLanguage tries sources in order: the requested code, a persisted preference,
 * a per-machine registry value and a built-in default. It stops at the first source that succeeds,
 * and it relies on the static ILanguageService helpers to translate between Language values and
 * resource-defined codes. TimedCache keeps ChunkAssembler instances matched through
 * CacheKeyComparer and drops the ones idle for more than four seconds. ReadOnlyListWrapper exposes
 * an array through the collection interfaces without allowing changes, and DelegateLogSink
 * forwards Serilog messages to a callback.
 */
#pragma warning disable SA1403 // File may only contain a single namespace

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Serilog.Core;
using Serilog.Events;
using ToolsResources;

/// <summary>
/// Yields true exactly when the bound value is null; the converter is one-way, so ConvertBack
/// throws.
/// </summary>
[System.Windows.Data.ValueConversion(typeof(object), typeof(bool))]
internal sealed class IsNullConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value is null;
    }
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        throw new System.NotSupportedException();
}
/// <summary>
/// Only the full constructor sets the readonly header fields (versions, ids, flags); the
/// parameterless one leaves them at their defaults and starts with a four-byte payload, Start of 0
/// and Multiplier of 1, matching the optional-parameter defaults below.
/// </summary>
internal sealed class BinaryRecord
{
    public readonly ushort MajorVersion;
    public readonly ushort MinorVersion;
    public readonly Guid TypeId;
    public readonly Guid InstanceId;
    public readonly ushort Flags;
    public byte[] Payload;
    public ushort Kind;
    public uint Length;
    public uint Start;
    public uint Multiplier;
    public BinaryRecord()
    {
        Start = 0;
        Multiplier = 1;
        Payload = new byte[4];
    }
    public BinaryRecord(ushort majorVersion, ushort minorVersion, Guid typeId, Guid instanceId, byte[] payload, ushort flags, uint length, ushort kind = 0, uint start = 0, uint multiplier = 1)
    {
        this.MajorVersion = majorVersion;
        this.MinorVersion = minorVersion;
        this.TypeId = typeId;
        this.InstanceId = instanceId;
        this.Payload = payload;
        this.Flags = flags;
        this.Length = length;
        this.Kind = kind;
        this.Start = start;
        this.Multiplier = multiplier;
    }
    /// <summary>
    /// These sizes are fixed and do not depend on the instance's own Length or Payload; this class
    /// never checks those against them.
    /// </summary>
    public int GetHeaderSize() => 56;
    public int GetMaxPayloadSize() => 1450;
}
/// <summary>
/// All members are explicit interface implementations: reads forward to the array and every
/// mutating member throws NotSupportedException. The array reference is kept, not copied, so later
/// changes the caller makes to its elements show through the view.
/// </summary>
internal sealed class ReadOnlyListWrapper<T>(T[] items) : System.Collections.IEnumerable, System.Collections.ICollection, System.Collections.IList, System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IReadOnlyCollection<T>, System.Collections.Generic.IReadOnlyList<T>, System.Collections.Generic.ICollection<T>, System.Collections.Generic.IList<T>
{
    private readonly T[] InnerCollection = items;

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() =>
        InnerCollection.GetEnumerator();

    int System.Collections.ICollection.Count => InnerCollection.Length;
    bool System.Collections.ICollection.IsSynchronized => false;
    object System.Collections.ICollection.SyncRoot => this;

    void System.Collections.ICollection.CopyTo(System.Array array, int index) =>
        InnerCollection.CopyTo(array, index);

    object System.Collections.IList.this[int index]
    {
        get => InnerCollection[index];

        // Element replacement is refused even though the backing array would allow it, which keeps
        // the view read-only.
        set => throw new NotSupportedException();
    }

    bool System.Collections.IList.IsFixedSize => true;
    bool System.Collections.IList.IsReadOnly => true;

    int System.Collections.IList.Add(object value) => throw new NotSupportedException();
    void System.Collections.IList.Clear() => throw new NotSupportedException();
    /// <summary>
    /// Lookups go through the array's own IList implementation, so equality follows the array's
    /// default comparison for its elements.
    /// </summary>
    bool System.Collections.IList.Contains(object value) =>
        ((System.Collections.IList)InnerCollection).Contains(value);
    int System.Collections.IList.IndexOf(object value) =>
        ((System.Collections.IList)InnerCollection).IndexOf(value);
    void System.Collections.IList.Insert(int index, object value) => throw new NotSupportedException();
    void System.Collections.IList.Remove(object value) => throw new NotSupportedException();
    void System.Collections.IList.RemoveAt(int index) => throw new NotSupportedException();
    System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator() =>
        ((System.Collections.Generic.IEnumerable<T>)InnerCollection).GetEnumerator();
    int System.Collections.Generic.IReadOnlyCollection<T>.Count => InnerCollection.Length;
    T System.Collections.Generic.IReadOnlyList<T>.this[int index] => InnerCollection[index];

    int System.Collections.Generic.ICollection<T>.Count => InnerCollection.Length;
    bool System.Collections.Generic.ICollection<T>.IsReadOnly => true;
    void System.Collections.Generic.ICollection<T>.Add(T item) => throw new NotSupportedException();
    void System.Collections.Generic.ICollection<T>.Clear() => throw new NotSupportedException();
    bool System.Collections.Generic.ICollection<T>.Contains(T item) =>
        ((System.Collections.Generic.ICollection<T>)InnerCollection).Contains(item);
    void System.Collections.Generic.ICollection<T>.CopyTo(T[] array, int arrayIndex) =>
        ((System.Collections.Generic.ICollection<T>)InnerCollection).CopyTo(array, arrayIndex);
    bool System.Collections.Generic.ICollection<T>.Remove(T item) => throw new NotSupportedException();
    T System.Collections.Generic.IList<T>.this[int index]
    {
        get => InnerCollection[index];

        set => throw new NotSupportedException();
    }
    int System.Collections.Generic.IList<T>.IndexOf(T item) =>
        ((System.Collections.Generic.IList<T>)InnerCollection).IndexOf(item);
    void System.Collections.Generic.IList<T>.Insert(int index, T item) => throw new NotSupportedException();
    void System.Collections.Generic.IList<T>.RemoveAt(int index) => throw new NotSupportedException();
}
/// <summary>
/// The instance methods select and report the UI language, while the static helpers below convert
/// between the Language enum and the resource-defined language codes.
/// </summary>
internal interface ILanguageService
{
    Language GetCurrentThreadLanguage();
    void SetLanguage(Language ln);
    void SetLanguage(string languageCode);
    /// <summary>
    /// Maps each listed Language value to its code from ResourceStrings. Any other value, including
    /// one outside the enum, yields the same code as English.
    /// </summary>
    public static string LanguageToLanguageCode(Language ln)
    {
        string code;
        switch (ln)
        {
            case Language.English:
                code = ResourceStrings.GetString(-1659879638);
                break;
            case Language.German:
                code = ResourceStrings.GetString(-1659879645);
                break;
            case Language.Danish:
                code = ResourceStrings.GetString(-1659879624);
                break;
            case Language.Spanish:
                code = ResourceStrings.GetString(-1659879631);
                break;
            case Language.French:
                code = ResourceStrings.GetString(-1659879730);
                break;
            case Language.Italian:
                code = ResourceStrings.GetString(-1659879737);
                break;
            case Language.Japanese:
                code = ResourceStrings.GetString(-1659879716);
                break;
            case Language.Korean:
                code = ResourceStrings.GetString(-1659879723);
                break;
            case Language.Polish:
                code = ResourceStrings.GetString(-1659879710);
                break;
            default:
                code = ResourceStrings.GetString(-1659879638);
                break;
        }

        return code;
    }

    /// <summary>
    /// Lowercases the input with the current culture and compares it by exact equality against each
    /// resource code in turn, and the first match wins. An unrecognised code returns English, and a
    /// null argument throws because ToLower is called on it.
    /// </summary>
    public static Language LanguageCodeToLanguage(string ln)
    {
        Language language;
        switch (ln.ToLower())
        {
            case var code when code == ResourceStrings.GetString(-1659879638):
                language = Language.English;
                break;
            case var code when code == ResourceStrings.GetString(-1659879645):
                language = Language.German;
                break;
            case var code when code == ResourceStrings.GetString(-1659879624):
                language = Language.Danish;
                break;
            case var code when code == ResourceStrings.GetString(-1659879631):
                language = Language.Spanish;
                break;
            case var code when code == ResourceStrings.GetString(-1659879730):
                language = Language.French;
                break;
            case var code when code == ResourceStrings.GetString(-1659879737):
                language = Language.Italian;
                break;
            case var code when code == ResourceStrings.GetString(-1659879716):
                language = Language.Japanese;
                break;
            case var code when code == ResourceStrings.GetString(-1659879723):
                language = Language.Korean;
                break;
            case var code when code == ResourceStrings.GetString(-1659879710):
                language = Language.Polish;
                break;
            default:
                language = Language.English;
                break;
        }

        return language;
    }
}
/// <summary>
/// Each ChunkAssembler is stored as both key and value, and CacheKeyComparer decides when two of
/// them count as the same entry.
/// </summary>
internal sealed class TimedCache
{
    private Dictionary<ChunkAssembler, ChunkAssembler> RegisteredMessages = new(new CacheKeyComparer());

    /// <summary>
    /// Builds a candidate from id and length and adds it only if no equal entry exists, then
    /// returns the stored entry. A repeat call therefore returns the first instance, not the newly
    /// built one.
    /// </summary>
    public ChunkAssembler GetOrAdd(Guid id, uint length)
    {
        var newMessage = new ChunkAssembler(id, length);
        if (!RegisteredMessages.ContainsKey(newMessage))
        {
            RegisteredMessages.Add(newMessage, newMessage);
        }

        return RegisteredMessages[newMessage];
    }

    public void Remove(ChunkAssembler message)
    {
        RegisteredMessages.Remove(message);
    }

    /// <summary>
    /// Drops every entry whose last activity tick is more than 4000 ms before now. For example,
    /// with now at 10000 and last activity at 5000, the gap of 5000 exceeds 4000, so that entry is
    /// removed.
    /// </summary>
    public void RemoveExpired()
    {
        var now = Environment.TickCount;
        var oldMessages = RegisteredMessages.Where(KVPair => now - KVPair.Value.GetLastActivityTick() > 4 * 1000).Select(KVPair => KVPair.Value);
        if (oldMessages != null)
        {
            foreach (var message in oldMessages)
            {
                RegisteredMessages.Remove(message);
            }
        }
    }

    public void Clear()
    {
        RegisteredMessages.Clear();
    }
}
/// <summary>
/// Returns true if any bound value is a boolean true. OfType skips values that are not bool, such
/// as null, and an empty or all-false set gives false; for example {false, null, true} yields true.
/// </summary>
public sealed class AnyTrueConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var conditions = System.Linq.Enumerable.OfType<bool>(values);
        return System.Linq.Enumerable.Any(conditions, condition => condition);
    }
    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException();
}
/// <summary>
/// Renders the event's message with its property values and passes only that text to the callback,
/// leaving out level, timestamp and exception.
/// </summary>
public sealed class DelegateLogSink(System.Action<string> logMsg) : ILogEventSink
{
    readonly System.Action<string> LogMessage = logMsg;

    public void Emit(LogEvent logEvent)
    {
        LogMessage.Invoke(logEvent.RenderMessage());
    }
}
internal sealed partial class LanguageService : ILanguageService
{
    private readonly ISettingsStore Settings;

    private readonly ILogger<LanguageService> Logger;

    /// <summary>
    /// Starts the settings store as soon as the service is built; TryGetSelectedLanguage stops it
    /// again after saving a choice.
    /// </summary>
    public LanguageService(ISettingsStore settings, ILogger<LanguageService> logger)
    {
        Logger = logger;
        Settings = settings;
        Settings.Start();
    }

    /// <summary>
    /// Reads the current thread's UI culture as a two-letter ISO code and maps it back, so a
    /// language outside the supported set reports as English.
    /// </summary>
    public Language GetCurrentThreadLanguage() => ILanguageService.LanguageCodeToLanguage(System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

    public void SetLanguage(Language ln)
    {
        var languageCode = ILanguageService.LanguageToLanguageCode(ln);
        SetLanguage(languageCode);
    }
    /// <summary>
    /// Each step returns true only if it applied a culture, so the first success ends the chain.
    /// SetDefaultFallback runs last without a guard, so any exception it raises reaches the caller.
    /// </summary>
    public void SetLanguage(string languageCode)
    {
        if (TryGetSelectedLanguage(languageCode))
        {
            return;
        }

        if (TryGetPersistedLanguagePreference())
        {
            return;
        }

        if (TryFallbackToSystemPreferences())
        {
            return;
        }

        SetDefaultFallback();
    }

    /// <summary>
    /// Applies the requested code only after CheckAvailability passes, then saves the culture's
    /// name in settings and stops the store. Any exception is logged and reported as false, so
    /// SetLanguage moves on to the next source.
    /// </summary>
    private bool TryGetSelectedLanguage(string languageCode)
    {
        try
        {
            if (!CheckAvailability(languageCode))
            {
                return false;
            }

            var language = SetUIThreadCulture(languageCode);

            // The stored value is the culture's canonical Name, not the raw argument, so a code
            // such as "EN-us" is saved as "en-US".
            Settings.SetSetting(ResourceStrings.GetString(-1659879829), language.Name);
            Settings.Stop();

            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ResourceStrings.GetString(-1659879814) + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Reads a Windows language id from a per-machine registry key whose path joins resource
    /// strings with the company and product names. The value name is the same resource string used
    /// as the settings key above. The culture found here is applied but not saved to settings.
    /// </summary>
    private bool TryFallbackToSystemPreferences()
    {
        RegistryKey? registryKey = null;

        var regKey = ResourceStrings.GetString(-1659887156) + BrandingResources.AppResources.CompanyName + ResourceStrings.GetString(-1659887140) + BrandingResources.AppResources.ProductName + ResourceStrings.GetString(-1659887148);
        var regCompany = ResourceStrings.GetString(-1659879829);
        try
        {
            // The key is opened read-only, and a missing key is logged and hands over to the next
            // fallback.
            registryKey = Registry.LocalMachine.OpenSubKey(regKey);
            if (registryKey is null)
            {
                Logger.LogError(ResourceStrings.GetString(-1659887135) + regKey + ResourceStrings.GetString(-1659887210));
                return false;
            }
            // An absent value gives null. A value of a non-integer type makes this cast throw, and
            // the catch below logs that and returns false.
            var langId = (int?)registryKey.GetValue(regCompany);
            if (!TryGetCultureName(langId, out var langCode) || !CheckAvailability(langCode))
            {
                Logger.LogError(ResourceStrings.GetString(-1659887186) + langId + ResourceStrings.GetString(-1659887210));
                return false;
            }

            SetUIThreadCulture(langCode);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ResourceStrings.GetString(-1659887249) + ex.Message);
        }
        finally
        {
            // Runs on every exit path, including the early returns above, so the opened key is
            // always released.
            if (registryKey is not null)
            {
                registryKey.Dispose();
            }
        }

        return false;
    }

    /// <summary>
    /// Converts a Windows locale id to its two-letter ISO language name. A null id leaves the name
    /// empty and an unknown id throws inside GetCultureInfo; both cases give false.
    /// </summary>
    private static bool TryGetCultureName(int? langId, out string name)
    {
        name = string.Empty;

        try
        {
            if (langId is not null)
            {
                name = System.Globalization.CultureInfo.GetCultureInfo(langId.Value).TwoLetterISOLanguageName;
            }
        }
        catch
        {
            return false;
        }

        return !string.IsNullOrEmpty(name);
    }

    private static void SetDefaultFallback() => SetUIThreadCulture(ResourceStrings.GetString(-1659879638));

    /// <summary>
    /// Changes only the calling thread's UI culture, and constructing the CultureInfo throws for a
    /// name the system does not recognise.
    /// </summary>
    private static System.Globalization.CultureInfo SetUIThreadCulture(string langCode)
    {
        var language = new System.Globalization.CultureInfo(langCode);

        System.Globalization.CultureInfo.CurrentUICulture = language;

        return language;
    }

    /// <summary>
    /// Null or empty codes fail at once; otherwise the code must name a known culture and also
    /// yield a resource set.
    /// </summary>
    private static bool CheckAvailability(string languageCode)
    {
        if (string.IsNullOrEmpty(languageCode))
        {
            return false;
        }

        if (!CheckIfSupported(languageCode))
        {
            return false;
        }

        return CheckIfResourcesAvailable(languageCode);
    }

    /// <summary>
    /// Compares case-insensitively against every culture name, so "EN-us" matches "en-US".
    /// </summary>
    private static bool CheckIfSupported(string languageCode) => System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).Any(ci => string.Equals(ci.Name, languageCode, StringComparison.CurrentCultureIgnoreCase));
    /// <summary>
    /// Because tryParents is set, a culture without its own resources can be satisfied by a parent
    /// culture's set, so a non-null result does not require a dedicated translation.
    /// </summary>
    private static bool CheckIfResourcesAvailable(string languageCode) => LocalizationResources.LocalizationResources_Global.ResourceManager.GetResourceSet(new System.Globalization.CultureInfo(languageCode), createIfNotExists: true, tryParents: true) is not null;
}
#pragma warning restore SA1403 // File may only contain a single namespace
