using System.Collections.Generic;

namespace RemoteDeviceStandIn;

// Keep-alive and chat: a keep-alive is answered with one, a chat message is echoed back.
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
            lock (ChatLog)
            {
                ChatLog.Add(System.Text.Encoding.UTF8.GetString(message.Body));
            }

            link.Send(ChannelEvent.ChatMessage, message.Body);
        });
    }

    partial void AddFileHandlers();

    partial void AddProcessHandlers();
}
