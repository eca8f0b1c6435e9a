using System.Collections.Generic;
using System.IO.Compression;

namespace RemoteDeviceStandIn;

// The remote screen: the device's own screen is a pixel buffer (Width x Height, 3 bytes B, G, R
// per pixel) that anyone may draw on. A client that turns the stream on (RequestScreenQualityMetric
// with slot 0 set) gets the display description, the whole screen in tiles, compressed with
// the native bitmap codec when its encoding flags ask for it (2), else with zlib, and its desktop
// session list; turning it off
// (MultiSessionUpdate, or ScreenSharingRequest for older clients) stops the stream.
internal sealed partial class RemoteDevice
{
    public const int TileSize = 16;
    public const int CodecEncoding = 2;

    public int ScreenWidth { get; } = 64;

    public int ScreenHeight { get; } = 48;

    /// <summary>The device's screen, row by row, 3 bytes (B, G, R) per pixel.</summary>
    public byte[] Screen { get; private set; } = System.Array.Empty<byte>();

    /// <summary>The links the screen is streamed to.</summary>
    public HashSet<DeviceLink> ScreenViewers { get; } = new();

    partial void AddScreenHandlers()
    {
        Screen = new byte[ScreenWidth * ScreenHeight * 3];
        for (var i = 0; i < ScreenWidth * ScreenHeight; i++)
        {
            Screen[i * 3] = (byte)(i % ScreenWidth * 4);
            Screen[(i * 3) + 1] = (byte)(i / ScreenWidth * 5);
            Screen[(i * 3) + 2] = 0x80;
        }

        On(ChannelEvent.RequestScreenQualityMetric, (link, message) =>
        {
            var request = message.Read<OptionFlags>();
            if (!request.IsActive)
            {
                StopScreen(link);
                return;
            }

            lock (ScreenViewers)
            {
                ScreenViewers.Add(link);
            }

            var codec = request.SupportedEncodingFlags == CodecEncoding;
            link.Send(ChannelEvent.ScreenDisplayChanged, new DisplayChangeInfo
            {
                Width = ScreenWidth,
                Height = ScreenHeight,
                DepthBytes = 3,
                ScreenSharingMode = codec ? 0x10001u : 1u,
            });
            link.Send(ChannelEvent.ScreenUpdate, new RectBatch { Rects = Tiles(codec) });
            // Its desktop sessions: the one this process runs in, active.
            link.Send(ChannelEvent.SessionListResponse, new ProfileHolder
            {
                Sessions = new List<ItemRecord> { new() { SessionID = System.Diagnostics.Process.GetCurrentProcess().SessionId, SessionName = "Console", Username = System.Environment.UserName, Active = true, IsDefault = true } },
                Status = Shell.ConnectionStatus.Success,
            });
        });
        On(ChannelEvent.MultiSessionUpdate, (link, message) =>
        {
            if (!message.Read<OptionFlags>().IsActive)
            {
                StopScreen(link);
            }
        });
        On(ChannelEvent.ScreenSharingRequest, (link, message) =>
        {
            if (!message.Read<SetCaptureRequest>().IsSharing)
            {
                StopScreen(link);
            }
        });
    }

    /// <summary>The screen cut into tiles, each compressed.</summary>
    public List<RectRecord> Tiles(bool codec)
    {
        var tiles = new List<RectRecord>();
        for (var y = 0; y < ScreenHeight; y += TileSize)
        {
            for (var x = 0; x < ScreenWidth; x += TileSize)
            {
                var w = System.Math.Min(TileSize, ScreenWidth - x);
                var h = System.Math.Min(TileSize, ScreenHeight - y);
                var pixels = new byte[w * h * 3];
                for (var row = 0; row < h; row++)
                {
                    System.Buffer.BlockCopy(Screen, (((y + row) * ScreenWidth) + x) * 3, pixels, row * w * 3, w * 3);
                }

                tiles.Add(new RectRecord
                {
                    X = x,
                    Y = y,
                    Width = w,
                    Height = h,
                    Data = codec ? ShellNative.CompressBitmap(pixels) : ZLibCompression.Compress(pixels, CompressionLevel.Optimal),
                });
            }
        }

        return tiles;
    }

    private void StopScreen(DeviceLink link)
    {
        lock (ScreenViewers)
        {
            ScreenViewers.Remove(link);
        }
    }
}
