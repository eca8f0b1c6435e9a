using Google.Protobuf;
using Xunit;

namespace Program.Tests;

// 004_Shell [7 of 15]: the shared pieces the remote client rests on (protobuf messages and their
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
    }

    [Fact]
    public void TextTripletMapsToLabeledStringsAndBack()
    {
        var triplet = new TextTriplet("dest", "mask", "gw");
        LabeledStrings data = triplet.ToData();
        TextTriplet back = ItemBatch.Parser.ParseFrom(new ItemBatch { Items = { data } }.ToByteArray()).Items[0].ToDto();

        Assert.Equal(("dest", "mask", "gw"), (back.FirstValue(), back.SecondValue(), back.ThirdValue()));
    }
}
