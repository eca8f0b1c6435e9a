using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Configurator;
using LegacyRouterConfigurator.Login;
using Xunit;

/// <summary>
/// The router configurator (003): server settings, the routing and MAC white-list editors, the
/// router password rules, the offline (USB) file, help and the resources of its messages.
/// </summary>
[Collection("003 settings")]
public class RouterConfiguratorTests : IDisposable
{
    private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), "rc-tests-" + Guid.NewGuid().ToString("N"));
    private readonly MessageRecorder messages = new MessageRecorder();

    public RouterConfiguratorTests()
    {
        AppPaths.DataDirectory = dataDirectory;
        Configurator.AppContext.Instance = messages;
        Configurator.AppContext.Session = new SettingsViewModel();
    }

    public void Dispose()
    {
        AppPaths.DataDirectory = null;
        if (Directory.Exists(dataDirectory)) Directory.Delete(dataDirectory, true);
    }

    private sealed class MessageRecorder : IMessageHost
    {
        public readonly List<string> Shown = new List<string>();
        public void ShowMessage(string key) => Shown.Add(key);
    }

    // The page passes its Dispatcher to the constructor that runs this one; WPF's Dispatcher does not load here.
    private static RouterConfigurationViewModel PageConfiguration() => new RouterConfigurationViewModel();

    [Fact]
    public void ServerAndProxySettings_AreSavedAndReadBackByTheNextSession()
    {
        var settings = new SettingsViewModel();
        Assert.Equal(SettingsViewModel.ServerOption.PublicServerOptionType, settings.SelectedServerOption);

        settings.SelectedServerOption = SettingsViewModel.ServerOption.PrivateServerOptionType;
        settings.WebApiUrl = "http://127.0.0.1:5999/";
        settings.ProxyType = ProxyMode.HTTP;
        settings.ProxyAddress = "127.0.0.1";
        settings.ProxyPort = 3128;
        settings.ProxyUserName = "proxy-user";

        var next = new SettingsViewModel();
        Assert.Equal(SettingsViewModel.ServerOption.PrivateServerOptionType, next.SelectedServerOption);
        Assert.True(next.IsServerPrivate);
        Assert.Equal("http://127.0.0.1:5999/", next.WebApiUrl);
        Assert.Equal(ProxyMode.HTTP, next.ProxyType);
        Assert.True(next.IsProxyAuthenticationSupported);
        Assert.Equal("127.0.0.1", next.ProxyAddress);
        Assert.Equal(3128, next.ProxyPort);
        Assert.Equal("proxy-user", next.ProxyUserName);
        Assert.True(File.Exists(Path.Combine(dataDirectory, "Settings.xml")));
    }

    [Fact]
    public void ChangingTheServerUrl_SignsOut_ButBlankingItForAPrivateServerDoesNot()
    {
        var settings = new SettingsViewModel();
        settings.GetApiClient();
        settings.UserPassword = "secret";
        settings.SignIn(new JwtToken("opaque-token"));
        Assert.True(settings.SignedIn);

        // Switching to a private server blanks the default URL; a blank URL is not saved and keeps the session.
        settings.SelectedServerOption = SettingsViewModel.ServerOption.PrivateServerOptionType;
        Assert.Equal(string.Empty, settings.WebApiUrl);
        Assert.True(settings.SignedIn);

        settings.WebApiUrl = "http://127.0.0.1:5998/";
        Assert.False(settings.SignedIn);
        Assert.Equal(string.Empty, settings.UserPassword);
        Assert.Equal("http://127.0.0.1:5998/", new SettingsViewModel().WebApiUrl);
    }

    [Fact]
    public void RoutingEditor_RefusesABadAddressABadNetmaskAndThe51stEntry()
    {
        var configuration = PageConfiguration();
        RoutingViewModel routing = configuration.RoutingModeConfiguration;

        routing.CurrentRoutingTableEntry.IpAddress = "10.0.0.256";
        routing.CurrentRoutingTableEntry.SubnetMask = "255.255.255.0";
        routing.AddRoutingTableEntryCommand.Execute(null);
        Assert.Empty(routing.RoutingTableEntries);
        Assert.Equal("IP_ADDRESS_INVALID", messages.Shown.Last());

        routing.CurrentRoutingTableEntry.IpAddress = "10.0.0.0";
        routing.CurrentRoutingTableEntry.SubnetMask = "255.0.255.0";
        routing.AddRoutingTableEntryCommand.Execute(null);
        Assert.Empty(routing.RoutingTableEntries);
        Assert.Equal("NETMASK_INVALID", messages.Shown.Last());
        Assert.False(configuration.ApplyRoutingMode);

        routing.CurrentRoutingTableEntry.SubnetMask = "255.255.0.0";
        for (int i = 0; i < 50; i++) routing.AddRoutingTableEntryCommand.Execute(null);
        Assert.Equal(50, routing.RoutingTableEntries.Count);
        Assert.True(configuration.ApplyRoutingMode);
        // Each added entry is its own copy: editing the next one leaves the table as it was.
        routing.CurrentRoutingTableEntry.IpAddress = "10.1.0.0";
        Assert.All(routing.RoutingTableEntries, e => Assert.Equal("10.0.0.0", e.IpAddress));

        routing.AddRoutingTableEntryCommand.Execute(null);
        Assert.Equal(50, routing.RoutingTableEntries.Count);
        Assert.Equal("TOO_MANY_STATIC_ROUTING_TABLE_ENTRIES", messages.Shown.Last());
        // The main window shows each message by its resource text.
        Assert.All(messages.Shown, key => Assert.NotNull(LocalizationResources.AppResources.ResourceManager.GetString(key)));
    }

    [Fact]
    public void MacWhiteList_AddsAValidAddressOnce_AndDropsOutOfRangeOctetsOrTheSameAddressInShortForm()
    {
        var configuration = PageConfiguration();
        SharingViewModel sharing = configuration.InternetSharingConfiguration;
        Assert.False(configuration.ApplyInternetSharing);

        void Add(params string[] octets)
        {
            (sharing.MacOctet1, sharing.MacOctet2, sharing.MacOctet3) = (octets[0], octets[1], octets[2]);
            (sharing.MacOctet4, sharing.MacOctet5, sharing.MacOctet6) = (octets[3], octets[4], octets[5]);
            sharing.AddMacAddressCommand.Execute(null);
        }

        Add("0a", "1b", "2c", "3d", "4e", "5f");
        Assert.Equal("00", sharing.MacOctet1);
        Add("0a", "1b", "2c", "3d", "4e", "5f");
        Assert.Equal(new[] { "0a-1b-2c-3d-4e-5f" }, sharing.WhiteList);
        Assert.True(configuration.ApplyInternetSharing);

        Add("100", "1b", "2c", "3d", "4e", "5f");
        Add("a", "1b", "2c", "3d", "4e", "5f");
        Assert.Single(sharing.WhiteList);
        Assert.Equal("a", sharing.MacOctet1);
    }

    [Fact]
    public void MacWhiteList_StoresSingleDigitAndUppercaseOctetsAsTwoLowercaseDigits_AndShowsTheResetInputs()
    {
        SharingViewModel sharing = PageConfiguration().InternetSharingConfiguration;
        (sharing.MacOctet1, sharing.MacOctet2, sharing.MacOctet3) = ("A", "1B", "2c");
        (sharing.MacOctet4, sharing.MacOctet5, sharing.MacOctet6) = ("3d", "4e", "5F");
        var changed = new List<string>();
        sharing.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        sharing.AddMacAddressCommand.Execute(null);

        Assert.Equal(new[] { "0a-1b-2c-3d-4e-5f" }, sharing.WhiteList);
        Assert.Contains(nameof(SharingViewModel.MacOctet1), changed);
    }

    [Fact]
    public void RouterPassword_NeedsEightCharactersAndMixedCharacters_AndAMatchingConfirmation()
    {
        var configuration = PageConfiguration();
        configuration.IsUSB = true;

        configuration.NewPassword = "Abc1234";
        Assert.True(configuration.ApplyPassword);
        Assert.Equal("s452220814", configuration.NewPasswordErrorMessage);

        configuration.NewPassword = "abcdefgh";
        Assert.Equal("s452220848", configuration.NewPasswordErrorMessage);

        configuration.NewPassword = "Abcdefg1";
        Assert.Equal(string.Empty, configuration.NewPasswordErrorMessage);
        configuration.ConfirmPassword = "Abcdefg2";
        Assert.False(configuration.PasswordsMatch);
        Assert.False(configuration.HasApplyPending);

        configuration.ConfirmPassword = "Abcdefg1";
        Assert.True(configuration.HasApplyPending);
    }

    [Fact]
    public void OfflineConfigurationFile_HoldsTheSectionsSet_AndNoPlainPassword()
    {
        var path = Path.Combine(dataDirectory, "RouterConfig.xml");
        Directory.CreateDirectory(dataDirectory);
        var route = new RoutingTableEntry { NetworkInterface = RoutingTableEntry.RoutingInterface.WAN, IpAddress = "10.2.0.0", SubnetMask = "255.255.0.0" };
        var request = new ApplyRequest("admin", "Current1");
        request.SetLan(false, new List<LanAddressEntry> { new LanAddressEntry { IpAddress = "192.168.7.1", SubnetMask = "255.255.255.0" } });
        request.SetRouting(true, new List<RoutingTableEntry> { route });
        request.SetInternetSharing(true, false, true, new List<string> { "0a-1b-2c-3d-4e-5f" });
        request.SetPassword("admin", "NewPass1");
        request.Save(path);

        XElement root = XDocument.Load(path).Root;
        Assert.Equal("false", (string)root.Element("LAN").Element("DHCP"));
        Assert.Equal("192.168.7.1", (string)root.Element("LAN").Element("Address").Element("IpAddress"));
        XElement written = root.Element("Routing").Element("Route");
        Assert.Equal(("s452214490", "10.2.0.0", "255.255.0.0"), ((string)written.Element("Interface"), (string)written.Element("IpAddress"), (string)written.Element("SubnetMask")));
        Assert.Equal("0a-1b-2c-3d-4e-5f", (string)root.Element("InternetSharing").Element("MacAddress"));
        Assert.Null(root.Element("WAN"));
        Assert.DoesNotContain("NewPass1", File.ReadAllText(path));
        Assert.Equal(AppPaths.Encrypt("NewPass1"), (string)root.Element("Password").Element("Password"));
    }

    /// <summary>HelpLauncher hands the shell the page under the resources' folder (the program's own, where it starts).</summary>
    [Fact]
    public void HelpPage_ShipsWhereTheResourcesPoint()
    {
        string page = Path.Combine(LocalizationResources.AppResources.LegacyRouterConfiguratorAppDocumentFolder, "documents", LocalizationResources.AppResources.LegacyRouterConfiguratorDocumentPath, "about");
        Assert.True(File.Exists(Path.Combine(System.AppContext.BaseDirectory, page)));
    }
}
