using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using App.Shell;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Program.Tests;

// 002_Shell, the Settings applet: link parsing, UI language, the proxy/port/language screen and
// the CA certificate import. The settings XML goes to a temp file; the message boxes (WPF) and the
// single-instance event (named EventWaitHandle) are Windows-only and not reached here.
public sealed class SettingsAppletTests : IDisposable
{
    // LanguageService and ILanguageService also stand in 004 and 005, so they are reached by name
    // in the applet's assembly.
    private static readonly Type LanguageServiceType = typeof(PreferenceStore).Assembly.GetType("LanguageService", true)!;

    private readonly string folder = Path.Combine(Path.GetTempPath(), "SettingsAppletTests-" + Guid.NewGuid().ToString("N"));
    private readonly CultureInfo uiCulture = CultureInfo.CurrentUICulture;

    public SettingsAppletTests()
    {
        Directory.CreateDirectory(folder);
        AppSettings.GetInstance().SetFilePath(Path.Combine(folder, "settings.xml"));
    }

    public void Dispose()
    {
        CultureInfo.CurrentUICulture = uiCulture;
        Directory.Delete(folder, true);
    }

    private static readonly string Protocol = $"{BrandingResources.AppResources.SettingsAppletProtocol}://";

    private static ArgumentParser.ParseResult Parse(params string[] args) =>
        new ArgumentParser(NullLogger<ArgumentParser>.Instance).ParseArguments(args, Protocol);

    [Fact]
    public void LinkGivesTheFileValue()
    {
        var result = Assert.IsType<ArgumentParser.ParseResult.ValueResult>(Parse(Protocol + "save fr"));
        Assert.Equal("fr", result.GetValue());
    }

    [Fact]
    public void LinkWithWrongPrefixOrNoArgumentsFails()
    {
        Assert.IsType<ArgumentParser.ParseResult.FailureResult>(Parse("other://save fr"));
        Assert.IsType<ArgumentParser.ParseResult.FailureResult>(Parse());
        Assert.IsType<ArgumentParser.ParseResult.FailureResult>(Parse(Protocol + "fr"));
    }

    [Fact]
    public void BarePrefixIsEmpty()
    {
        Assert.IsType<ArgumentParser.ParseResult.EmptyResult>(Parse(Protocol));
    }

    private static object NewLanguageService()
    {
        object logger = typeof(NullLogger<>).MakeGenericType(LanguageServiceType).GetField("Instance")!.GetValue(null)!;
        return Activator.CreateInstance(LanguageServiceType, new PreferenceStore(), logger)!;
    }

    private static void SetLanguage(object service, string code) =>
        LanguageServiceType.GetMethod("SetCurrentLanguage", new[] { typeof(string) })!.Invoke(service, new object[] { code });

    [Fact]
    public void ExplicitLanguageIsAppliedAndSaved()
    {
        SetLanguage(NewLanguageService(), "fr");

        Assert.Equal("fr", CultureInfo.CurrentUICulture.Name);
        Assert.Equal("fr", AppSettings.GetInstance().GetString("dec5.language", string.Empty));
        Assert.Equal("fr", ReadSavedValues()["dec5.language"]);
    }

    [Fact]
    public void UnknownLanguageFallsBackToTheSavedOneThenToEnglish()
    {
        AppSettings.GetInstance().SetString("dec5.language", "de");
        SetLanguage(NewLanguageService(), "not-a-language");
        Assert.Equal("de", CultureInfo.CurrentUICulture.Name);

        // No saved language, and no policy registry here: English.
        AppSettings.GetInstance().SetString("dec5.language", null);
        SetLanguage(NewLanguageService(), string.Empty);
        Assert.Equal("en", CultureInfo.CurrentUICulture.Name);
    }

    private ProxySettingsViewModel NewScreen(string proxyType)
    {
        var settings = AppSettings.GetInstance();
        settings.SetString("dec5.connectionPort", "8888");
        settings.SetString("dec5.proxyType", proxyType);
        settings.SetString("dec5.proxyHost", "proxy.test");
        settings.SetString("dec5.proxyPort", "0");
        settings.SetString("dec5.proxyUserName", "user");
        settings.SetString("dec5.proxyPassword", "secret");
        CultureInfo.CurrentUICulture = new CultureInfo("it");
        return (ProxySettingsViewModel)Activator.CreateInstance(typeof(ProxySettingsViewModel), NewLanguageService())!;
    }

    // The success/error dialog needs WPF, which does not load here: the apply throws after saving.
    private static void Apply(ProxySettingsViewModel screen) =>
        Assert.Throws<FileNotFoundException>(() => screen.ApplyConfigurationCommand.Execute(null));

    // key attribute → value attribute of every saved value element.
    private System.Collections.Generic.Dictionary<string, string> ReadSavedValues() =>
        XDocument.Load(Path.Combine(folder, "settings.xml")).Descendants()
            .Where(e => e.Attributes().Count() == 2)
            .ToDictionary(e => e.Attributes().First().Value, e => e.Attributes().Last().Value);

    [Fact]
    public void ScreenLoadsTheSettingsAndSavesNoProxyWithBlankFields()
    {
        var screen = NewScreen("3");
        Assert.Equal(ProxySettingsViewModel.ConnectionPort.Port8888, screen.SelectedConnectionPortOption);
        Assert.Equal(ProxyKind.HTTP, screen.ProxyType);
        Assert.Equal(80, screen.ProxyPort);
        Assert.Equal("proxy.test", screen.ProxyAddress);
        Assert.Equal(AppLanguage.Italian, screen.SelectedLanguage);

        screen.ProxyType = ProxyKind.None;
        screen.SelectedConnectionPortOption = ProxySettingsViewModel.ConnectionPort.Port443;
        screen.SelectedLanguage = AppLanguage.German;
        Apply(screen);

        var saved = ReadSavedValues();
        Assert.Equal("de", saved["dec5.language"]);
        Assert.Equal("443", saved["dec5.connectionPort"]);
        Assert.Equal("1", saved["dec5.proxyType"]);
        Assert.Equal(string.Empty, saved["dec5.proxyHost"]);
        Assert.Equal(string.Empty, saved["dec5.proxyPort"]);
        Assert.Equal(string.Empty, saved["dec5.proxyUserName"]);
        Assert.Equal(string.Empty, saved["dec5.proxyPassword"]);
    }

    [Fact]
    public void ScreenKeepsCredentialsOnlyForHttp()
    {
        var screen = NewScreen("2");
        Assert.False(screen.IsProxyAuthenticationSupported);
        Apply(screen);

        var saved = ReadSavedValues();
        Assert.Equal("proxy.test", saved["dec5.proxyHost"]);
        Assert.Equal("80", saved["dec5.proxyPort"]);
        Assert.Equal(string.Empty, saved["dec5.proxyUserName"]);

        screen.ProxyType = ProxyKind.HTTP;
        Apply(screen);
        Assert.Equal("user", ReadSavedValues()["dec5.proxyUserName"]);
        Assert.Equal("secret", ReadSavedValues()["dec5.proxyPassword"]);
    }

    // A settings file with no zoom element, as Save writes none (its names are the hidden
    // strings' stand-in tokens): the values are loaded all the same.
    [Fact]
    public void FileWithoutZoomStillLoadsTheValues()
    {
        File.WriteAllText(Path.Combine(folder, "settings.xml"),
            "<s-657395636><s-657395609 s-657395605=\"dec5.proxyHost\" s-657395696=\"saved.test\" /></s-657395636>");

        AppSettings.GetInstance().Load();
        Assert.Equal("saved.test", AppSettings.GetInstance().GetString("dec5.proxyHost", string.Empty));
    }

    // A CA certificate made here, written as the .pem the applet imports.
    private string WriteCertificate(string name)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        string file = Path.Combine(folder, name + ".pem");
        File.WriteAllText(file, certificate.ExportCertificatePem());
        return file;
    }

    private string Installed => Path.Combine(folder, "store", "InstalledSSLDecryptionCertificate.pem");

    [Fact]
    public void CertificateImportCopiesTheFileIntoTheFolder()
    {
        string source = WriteCertificate("ca");

        Assert.True(CertificateImporter.GetInstance().Import(source, Installed));
        Assert.Equal(File.ReadAllText(source), File.ReadAllText(Installed));
        Assert.Throws<FileNotFoundException>(() => CertificateImporter.GetInstance().Import(Path.Combine(folder, "missing.pem"), Installed));
    }

    [Fact]
    public void CertificateImportRefusesAFileWithNoCertificateAndKeepsTheInstalledOne()
    {
        CertificateImporter.GetInstance().Import(WriteCertificate("ca"), Installed);
        string installed = File.ReadAllText(Installed);
        string empty = Path.Combine(folder, "empty.pem");
        File.WriteAllText(empty, "no certificate here\n");

        Assert.Throws<CryptographicException>(() => CertificateImporter.GetInstance().Import(empty, Installed));
        Assert.Equal(installed, File.ReadAllText(Installed));
    }
}
