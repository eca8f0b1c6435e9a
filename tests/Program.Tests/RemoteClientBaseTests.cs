extern alias DiscoveryApp;
extern alias RemoteShell;

using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Google.Protobuf;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using ConfigStore = RemoteShell::ConfigStore;
using ConnectionCredential = RemoteShell::ConnectionCredential;
using ItemBatch = RemoteShell::ItemBatch;
using LabeledStrings = RemoteShell::LabeledStrings;
using ServerListMessage = RemoteShell::ServerListMessage;
using StatusMessage = RemoteShell::StatusMessage;
using StringDecoder = RemoteShell::StringDecoder;
using TextTriplet = RemoteShell::TextTriplet;
using static RemoteShell::ConfigMappingExtensions;
using XmlSettingsStore = DiscoveryApp::XmlSettingsStore;

namespace Program.Tests;

// 004_Shell: the shared pieces the remote client rests on (protobuf messages and their
// descriptor, settings store, UI language).
public class RemoteClientBaseTests
{
    [Fact]
    public void ServerListMessageRoundTripsThroughItsParserAndDescriptor()
    {
        var message = new ServerListMessage { Label = "relays" };
        message.Servers.Add(new LabeledStrings { FirstValue = "10.0.0.0", SecondValue = "255.0.0.0", ThirdValue = "10.0.0.1" });
        message.Servers.Add(new LabeledStrings { FirstValue = "only-first" });

        ServerListMessage parsed = ServerListMessage.Parser.ParseFrom(message.ToByteArray());

        Assert.Equal(message, parsed);
        Assert.Equal("10.0.0.1", parsed.Servers[0].ThirdValue);
        Assert.Equal("", parsed.Servers[1].SecondValue);
        Assert.Equal("ServerListMessage", ServerListMessage.ReflectionDescriptor.Name);
        Assert.Contains("\"firstValue\": \"10.0.0.0\"", parsed.ToString());
        var status = new StatusMessage { Status = StatusMessage.StatusValues.StatusCode.FeatureDisabled, Detail = "vpn" };
        Assert.Equal("{ \"status\": \"FEATURE_DISABLED\", \"detail\": \"vpn\" }", StatusMessage.Parser.ParseFrom(status.ToByteArray()).ToString());
    }

    [Fact]
    public void TextTripletMapsToLabeledStringsAndBack()
    {
        var triplet = new TextTriplet("dest", "mask", "gw");
        LabeledStrings data = triplet.ToData();
        TextTriplet back = ItemBatch.Parser.ParseFrom(new ItemBatch { Items = { data } }.ToByteArray()).Items[0].ToDto();

        Assert.Equal(("dest", "mask", "gw"), (back.FirstValue(), back.SecondValue(), back.ThirdValue()));
    }

    // ConfigStore is a singleton under %LOCALAPPDATA% (XDG_DATA_HOME here): point it at a temp
    // folder before its first use.
    private static ConfigStore Store() => StandInSessionKit.Store();

    private static string S(int key) => StringDecoder.GetString(key);

    // The password of a saved login is DPAPI-protected, which runs on Windows only; here the login
    // is saved without one, and the device's user/password pair goes to the per-device section.
    [Fact]
    public void ConfigStoreSavesAValueAndADeviceCredentialWithoutDpapiPassword()
    {
        ConfigStore store = Store();
        byte[] digest = { 0x0A, 0x1B, 0x2C };
        store.SetString("test.port", "5937");
        store.SetScopedValue(digest, "admin", "secret");
        store.AddCredential(new ConnectionCredential("192.0.2.7", "lab", ""));
        store.Save();

        var document = new XmlDocument();
        document.Load(store.GetConfigFilePath());
        XmlElement root = document.DocumentElement;
        Assert.Equal(S(1375934364), root.Name);
        Assert.NotNull(root.SelectSingleNode($"{S(1375934056)}/{S(1375934449)}[@{S(1375934341)}='test.port' and @{S(1375934344)}='5937']"));
        Assert.NotNull(root.SelectSingleNode($"{S(1375933533)}/{S(1375933551)}[@{S(1375933524)}='0A-1B-2C']/{S(1375934449)}[@{S(1375934341)}='admin' and @{S(1375934344)}='secret']"));
        Assert.NotNull(root.SelectSingleNode($"{S(1375933632)}/{S(1375933663)}[@{S(1375933487)}='192.0.2.7' and @{S(1375934341)}='lab']"));
        Assert.Equal("secret", store.GetScopedValue(digest, "admin", "typed"));
        Assert.Equal("typed", store.GetScopedValue(digest, "other", "typed"));

        store.RemoveScopedValue(digest, "admin");
        store.RemoveCredential(new ConnectionCredential("192.0.2.7", "lab", "ignored by equality"));
        Assert.Equal("typed", store.GetScopedValue(digest, "admin", "typed"));
        Assert.DoesNotContain(store.GetCredentials(), c => c.Address == "192.0.2.7");
    }

    [Fact]
    public void ConfigStoreImportsValuesFromAFileAndKeepsExplicitOnes()
    {
        ConfigStore store = Store();
        string file = Path.Combine(Directory.CreateTempSubdirectory("program-tests").FullName, "legacy.xml");
        string Entry(string key, string value) => $"<{S(1375934449)} {S(1375934341)}=\"{key}\" {S(1375934344)}=\"{value}\" />";
        File.WriteAllText(file, $"<{S(1375934436)}>{Entry("import.a", "1")}{Entry(S(1375934135), "first")}{Entry("import.a", "2")}</{S(1375934436)}>");

        store.ImportFile(file);

        Assert.Equal("2", store.GetString("import.a", null));
        Assert.Equal(2, store.GetInt("import.a", 0));
        // The second key takes the first key's value when the file lacks it.
        Assert.Equal("first", store.GetString(S(1375933763), null));
        Assert.Equal(7, store.GetValueOrDefault("missing", 7));
    }

    [Fact]
    public void ConfigStoreRunsChangeHandlersWhenItsFileChanges()
    {
        ConfigStore store = Store();
        using var changed = new ManualResetEventSlim();
        ConfigStore.ConfigChangedHandler handler = () => changed.Set();
        store.AddChangeHandler(handler);
        try
        {
            File.WriteAllText(Path.Combine(store.GetRootFolder(), S(1375933967)), "<changed/>");
            Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
        }
        finally
        {
            store.RemoveChangeHandler(handler);
        }
    }

    // The settings file's element names are hidden strings whose read queries differ from the
    // written names, so a saved file is not read back here: the saved preference is put in a store
    // that has no file yet (Start keeps what it holds).
    [Fact]
    public void LanguageIsTakenFromTheExplicitCodeThenTheSavedOneThenTheDefault()
    {
        CultureInfo before = CultureInfo.CurrentUICulture;
        string key = S(1375961686);
        XmlSettingsStore StoreIn(string folder) => new XmlSettingsStore(folder);
        RemoteShell::LanguageService Service(XmlSettingsStore store) => new RemoteShell::LanguageService(store, NullLogger<RemoteShell::LanguageService>.Instance);
        try
        {
            string explicitFolder = Directory.CreateTempSubdirectory("program-tests").FullName;
            XmlSettingsStore saved = StoreIn(explicitFolder);
            saved.SetSetting(key, "fr");
            Service(saved).SetLanguage("de");
            Assert.Equal("de", CultureInfo.CurrentUICulture.Name);
            Assert.Equal("de", saved.GetSetting<string>(key, null));
            Assert.Contains("\"de\"", File.ReadAllText(saved.GetName()));

            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            XmlSettingsStore withSaved = StoreIn(Directory.CreateTempSubdirectory("program-tests").FullName);
            withSaved.SetSetting(key, "fr");
            Service(withSaved).SetLanguage("not-a-culture");
            Assert.Equal("fr", CultureInfo.CurrentUICulture.Name);
            Assert.False(File.Exists(withSaved.GetName()));

            // No explicit or saved language, and no registry here: the fixed default culture.
            XmlSettingsStore empty = StoreIn(Directory.CreateTempSubdirectory("program-tests").FullName);
            Service(empty).SetLanguage("");
            Assert.Equal(S(1375961869), CultureInfo.CurrentUICulture.Name);
            Assert.Null(empty.GetSetting<string>(key, null));
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }
}
