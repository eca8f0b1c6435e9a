using System.Collections.Generic;

namespace RemoteDeviceStandIn;

// Keep-alive and chat: a keep-alive is answered with one, a chat line is echoed back in the
// device's name.
internal sealed partial class RemoteDevice
{
    public List<string> ChatLog { get; } = new();

    private void AddSessionHandlers()
    {
        On(ChannelEvent.KeepAlive, (link, _) => link.Send(ChannelEvent.KeepAlive, null));
        On(ChannelEvent.PingFromDevice, (link, _) => link.Send(ChannelEvent.PingFromDevice, null));
        On(ChannelEvent.Disconnect, (link, _) => link.Receiver.Disconnect());
        On(ChannelEvent.ChatMessage, (link, message) =>
        {
            var line = message.Read<NameValuePair>();
            lock (ChatLog)
            {
                ChatLog.Add(line.Value);
            }

            link.Send(ChannelEvent.ChatMessage, new NameValuePair { Name = Name, Value = line.Value });
        });
    }

    partial void AddFileHandlers();

    partial void AddProcessHandlers();
}
