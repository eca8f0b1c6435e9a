using Shell;
using System;

/// <summary>The device's screen messages, dispatched to the display's handlers.</summary>
internal sealed partial class RemoteDisplay
{
    private void OnStatusChanged(object? sender, DataEventArgs e)
    {
        var message = e.Message;
        switch (message.Header.Event)
        {
            case ChannelEvent.ScreenDisplayChanged:
                this.ProcessServerDesktopSwitch(message.Read<DisplayChangeInfo>());
                break;
            case ChannelEvent.ScreenResolutionChanged:
                this.ProcessServerResize(message.Read<ResolutionChangedInfo>());
                break;
            case ChannelEvent.ScreenUpdate:
                var batch = message.Read<RectBatch>();
                AppBootstrapper.MainWindow.Dispatcher.Invoke(new Action(() => this.ScreenUpdate_ScreenUpdate(batch)));
                break;
            case ChannelEvent.ScreenRectUpdate:
                var tile = message.Read<ScreenRectUpdate>();
                AppBootstrapper.MainWindow.Dispatcher.Invoke(new Action(() => this.ScreenUpdate_ScreenUpdate(tile)));
                break;
            case ChannelEvent.SessionListResponse:
                this.ProcessSessionListResponse(message.Read<ProfileHolder>());
                break;
        }
    }
}
