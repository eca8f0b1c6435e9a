extern alias DiscoveryApp;

using System.IO;
using Xunit;

namespace Program.Tests;

// The hidden-string stand-ins and the resources every part reads.
public class ResourceTests
{
    [Fact]
    public void HiddenStringsGiveTokensInTheCallersText()
    {
        var adapter = new DiscoveryApp::NetworkAdapter("eth0", null, true, null, null, null, false, null);
        string text = adapter.ToString();
        Assert.StartsWith("s-1659881818s-1659882185s-1659881911eth0s-1659881893", text);
        Assert.EndsWith("s-1659880997 }", text);
    }

    [Fact]
    public void AppDataPathAndLocalizedTextComeFromTheResources()
    {
        Assert.Equal("RelativeApplicationDataPath", BrandingResources.AppResources.RelativeApplicationDataPath);
        Assert.Equal("RelativeApplicationDataPath", Path.GetFileName(DiscoveryApp::AppDataLocator.GetAppDataPath()));
        Assert.Equal("Error", LocalizationResources.LocalizationResources_Global.Error);
        Assert.Equal("\r\n", ToolsResources.Globals.CommunicationSequenceTerminator);
    }
}
