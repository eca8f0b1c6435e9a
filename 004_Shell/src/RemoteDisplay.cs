/*
 * Receives screen rectangles from a remote device session, expands them into unmanaged buffers and
 * paints them into a WriteableBitmap that the UI shows. Desktop-switch and resize messages set the
 * display size, depth and sharing mode, allocate two full-screen unmanaged buffers and raise
 * Initialized. Each tile is then decompressed into the data buffer and copied pixel by pixel into
 * the bitmap's back buffer. StartViewing, StopViewing and the session's connect and disconnect
 * callbacks start and stop the stream, and the stop path frees the buffers on the UI thread. The
 * class also tracks the device's desktop sessions, saves PNG screenshots, keeps one static owner
 * for the native hook and can log throughput every five seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LocalizationResources;
using Microsoft.Win32;
using Serilog;
using Shell;
using Tools;

/// <summary>
/// Shows the remote screen of a connected device and handles its display and session updates.
/// </summary>
internal sealed partial class RemoteDisplay : INotifyPropertyChanged, IDisposable, IDisplaySource
{
    /// <summary>
    /// Native entry points called by Activate and ReleaseActive, which keep the static owner field
    /// in step with whether the hook is set.
    /// </summary>
    [DllImport("Tools0.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern bool SetHook(IntPtr hwnd, uint mode);

    [DllImport("Tools0.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern bool UnsetHook();

    /// <summary>
    /// The <see cref="RemoteDisplay"/> that currently owns the keyboard hook.
    /// </summary>
    private static RemoteDisplay? _activeHookOwner;

    public EventHandlerRef DeviceSettings;
    /// <summary>
    /// Raised after both unmanaged buffers are allocated on a desktop switch or resize; it is
    /// invoked without a null check, so it must be assigned before the first such message.
    /// </summary>
    public CompletionHandler? Initialized;
    /// <summary>
    /// Created lazily by UpdateImage to match the current size and pixel format; null until a batch
    /// arrives with a nonzero size.
    /// </summary>
    public WriteableBitmap? FrameBitmap;

    private readonly RemoteDeviceSession _deviceSession;
    /// <summary>
    /// True while both unmanaged buffers exist; batches are skipped while it is false, and
    /// DisposeScreenSharing frees only when it is set.
    /// </summary>
    private bool _isScreenSharingActive;
    /// <summary>
    /// Staging buffer for a compressed tile before ShellNative.DecompressBitmap, used when the
    /// pixel layout type is nonzero; sized DisplayWidth*DisplayHeight*bytes per pixel.
    /// </summary>
    private IntPtr _screenUpdateTempPinnedPtr;
    /// <summary>
    /// Receives each decompressed tile packed row after row with no padding, and
    /// WriteImageToCachedBitmap reads the tile from its start.
    /// </summary>
    private IntPtr _screenUpdateDataPinnedPtr;
    /// <summary>
    /// Prevents duplicate start or stop requests: set when a start is issued, cleared by the stop
    /// path.
    /// </summary>
    private bool _isScreenSharingRequested;
    /// <summary>
    /// Records that the viewer wants the stream, so a reconnect issues the start request again.
    /// </summary>
    private bool _isScreenSharing;
    /// <summary>
    /// Throughput counters that the stats thread logs and resets every five seconds.
    /// </summary>
    private int _statsFrameCount;
    private int _statsUpdateCount;
    private int _statsPixelCount;
    private int _statsPDUSize;
    private int _statsPixelCountRaw;
    private int _statsStartTick;
    private int _displayWidth;
    private int _displayHeight;
    private int _displayDepthBytes;
    private RelayCommand2? _screenshotCommand;
    private Tools.DeviceInfo.SessionInfo? _currentSession;
    /// <summary>
    /// Counts desktop switches received while sharing stays active with unchanged geometry; reset
    /// to zero each time the buffers are reallocated.
    /// </summary>
    private int _updateEventsCount;
    /// <summary>
    /// Last display mode pushed to the device info; cleared on dispose so the next allocation
    /// always pushes again.
    /// </summary>
    private DisplayMode? _currentDisplayMode;
    /// <summary>
    /// Limits the oversized-rectangle error log to its first occurrence for this instance.
    /// </summary>
    private bool _firstFrame = true;
    /// <summary>
    /// Packed mode word: the low four bits are the color format and the upper 16 bits the pixel
    /// layout type. The default 2 means color format 2, layout 0, two bytes per pixel and a Bgr555
    /// bitmap.
    /// </summary>
    private uint _screenSharingMode = 2;

    /// <summary>
    /// Subscribes to the session's connect, disconnect and status callbacks before any message can
    /// need them.
    /// </summary>
    public RemoteDisplay(RemoteDeviceSession session)
    {
        this._deviceSession = session;
        session.AddConnectionStartedHandler(new ShutdownHandler(this.Connection_Connected));
        session.AddConnectionStoppedHandler(new ShutdownHandler(this.Connection_Disconnected));
        session.AddStatusChangedHandler(new Callback(this.OnStatusChanged));
        // The setting defaults to 0, so the stats thread starts only when the configured value is
        // exactly 1.
        if (ConfigStore.GetInstance().GetInt(StringDecoder.GetString(1375960151), 0) == 1)
        {
            ThreadPool.QueueUserWorkItem(_ => this.mPrintStatsThread());
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Each size or depth setter also raises DisplayInfo, so bound text refreshes with the new
    /// values.
    /// </summary>
    public int DisplayWidth
    {
        get => this._displayWidth;
        set
        {
            this._displayWidth = value;
            this.RaisePropertyChanged(nameof(this.DisplayWidth));
            this.RaisePropertyChanged(nameof(this.DisplayInfo));
        }
    }

    public int DisplayHeight
    {
        get => this._displayHeight;
        set
        {
            this._displayHeight = value;
            this.RaisePropertyChanged(nameof(this.DisplayHeight));
            this.RaisePropertyChanged(nameof(this.DisplayInfo));
        }
    }

    public int DisplayDepthBytes
    {
        get => this._displayDepthBytes;
        set
        {
            this._displayDepthBytes = value;
            this.RaisePropertyChanged(nameof(this.DisplayDepthBytes));
            this.RaisePropertyChanged(nameof(this.DisplayInfo));
        }
    }

    /// <summary>
    /// Gets command used by Screenshot controlBar button.
    /// </summary>
    public ICommand ScreenshotCommand
    {
        // Created on first access and then reused; the can-execute predicate always returns true,
        // so the no-bitmap case is handled inside Screenshot.
        get => this._screenshotCommand ??= new RelayCommand2(_ => this.Screenshot(), _ => true);
    }

    public string DisplayInfo
    {
        get
        {
            // Depth is stored in bytes and shown in bits, e.g. 4 bytes is shown as 32.
            return string.Format(
                LocalizationResources_DeviceConnection.DisplayInfo,
                this.DisplayWidth,
                this.DisplayHeight,
                this.DisplayDepthBytes * 8);
        }
    }

    /// <summary>
    /// Frees the unmanaged tile buffers and releases the static hook only when this instance owns
    /// it, so disposing another display leaves the current owner's hook in place.
    /// </summary>
    public void Dispose()
    {
        this.DisposeScreenSharing();
        if (ReferenceEquals(_activeHookOwner, this))
        {
            ReleaseActive();
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns without raising anything when no handler is attached.
    /// </summary>
    protected void RaisePropertyChanged(string propertyName)
    {
        if (this.PropertyChanged == null)
        {
            return;
        }

        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Low four bits of the mode word; e.g. 0x00010003 gives 3.
    /// </summary>
    private uint GetColorFormat()
    {
        return this._screenSharingMode & 0xF;
    }

    /// <summary>
    /// Upper 16 bits of the mode word; e.g. 0x00010003 gives 1, while the default 2 gives 0.
    /// </summary>
    private uint GetPixelLayoutType()
    {
        return (this._screenSharingMode & 0xFFFF0000) >> 16;
    }

    /// <summary>
    /// Any nonzero layout type means three bytes, as does color format 1; otherwise the color
    /// format itself is the byte count, so mode 2 yields 2 and mode 4 yields 4.
    /// </summary>
    private uint GetBytesPerPixel()
    {
        if (this.GetPixelLayoutType() != 0)
        {
            return 3;
        }

        if (this.GetColorFormat() == 1)
        {
            return 3;
        }

        return this.GetColorFormat();
    }

    /// <summary>
    /// Wakes every 100 ms and, once 5000 ms have passed since the last reset, logs rates over the
    /// elapsed seconds, then resets the counters and the start tick; it loops for as long as the
    /// process runs.
    /// </summary>
    private void mPrintStatsThread()
    {
        while (true)
        {
            if (PlatformHelper.GetTickCount() - this._statsStartTick >= 5000)
            {
                // Skips the log line when no batch arrived in the window, but the counters are
                // still reset below.
                if (this._statsFrameCount > 0)
                {
                    // Divides by the real elapsed time rather than exactly five seconds, because
                    // the 100 ms polling can overshoot.
                    var seconds = (PlatformHelper.GetTickCount() - this._statsStartTick) / 1000.0;
                    // Compression compares received bytes with uncompressed pixel bytes; e.g.
                    // 25,000 received against 100,000 raw gives (1 - 0.25) * 100 = 75.00%.
                    var statsSummary = string.Create(
                                       CultureInfo.InvariantCulture,
                                       $"Screen output stats: {this._statsFrameCount / seconds:0.0} frames/s, " +
                                       $"{this._statsUpdateCount / seconds:0.0} updates/s, " +
                                       $"{this._statsPixelCount} pixels, " +
                                       $"{this._statsPDUSize} bytes, " +
                                       $"{this._statsPixelCountRaw} raw data bytes, " +
                                       $"{(1 - (this._statsPDUSize / (double)this._statsPixelCountRaw)) * 100.0:0.00}% compressed, " +
                                       $"{this._statsPDUSize / seconds:0.0} pixels/s");
                    Log.Logger.Information(statsSummary);
                }

                this.ResetStats();
                this._statsStartTick = PlatformHelper.GetTickCount();
            }

            Thread.Sleep(100);
        }
    }

    private void ResetStats()
    {
        this._statsPixelCount = 0;
        this._statsFrameCount = 0;
        this._statsPDUSize = 0;
        this._statsPixelCountRaw = 0;
        this._statsUpdateCount = 0;
    }

    /// <summary>
    /// Without a frame, shows an error box on the remote desktop window's dispatcher; otherwise
    /// asks for a path that defaults to the device name and encodes the current bitmap as a
    /// single-frame PNG.
    /// </summary>
    private void Screenshot()
    {
        if (this.FrameBitmap == null)
        {
            ((FeatureWindow)this._deviceSession.RemoteFeatures.GetRemoteDesktopControl()).Dispatcher.BeginInvoke(
                new Action(() => MessageBoxHelper.ShowMessageWithButtons(LocalizationResources_DeviceConnection.ErrorTakingScreenshot, AppBootstrapper.ErrorCaption, MessageKind.Error, false, string.Empty)));
        }
        else
        {
            var sfd = new SaveFileDialog();
            sfd.FileName = this._deviceSession.DeviceName + ".png";
            sfd.DefaultExt = ".png";
            sfd.Filter = LocalizationResources_DeviceConnection.PNGImage + " (.png)|*.png";
            if (sfd.ShowDialog() == true)
            {
                var encoder = new PngBitmapEncoder();
                var bframe = BitmapFrame.Create(this.FrameBitmap);
                encoder.Frames.Add(bframe);
                // The using declaration closes the file when the method returns, after Save has
                // written it.
                using var fStream = File.Create(sfd.FileName);
                encoder.Save(fStream);
            }
        }
    }

    /// <summary>
    /// Sets the intent flag first, so a later reconnect also restarts the stream.
    /// </summary>
    public void StartViewing()
    {
        this._isScreenSharing = true;
        this.SendStartScreenDataMessage(); // Tell server to start sending screen data.
    }

    public void StopViewing()
    {
        this._isScreenSharing = false;
        this.SendStopScreenDataMessage(); // Tell server to stop sending screen data.
    }

    /// <summary>
    /// Issues a request only when none is outstanding and the device is connected; the start itself
    /// is sent as a device info update request on the session.
    /// </summary>
    private void SendStartScreenDataMessage()
    {
        if (!this._isScreenSharingRequested && this._deviceSession.IsDeviceConnected)
        {
            this._isScreenSharingRequested = true;
            this._deviceSession.RequestDeviceInfoUpdate();
        }
    }

    private void SendStopScreenDataMessage()
    {
        if (this._isScreenSharingRequested)
        {
            this._isScreenSharingRequested = false;
            if (this._deviceSession.ClientVersion < new ZENSATIA.Common.ZENSATIAVersion(0, 93, 0, 0).ToNumber())
            {
                var message = new SetCaptureRequest
                {
                    IsSharing = false,
                };

                this._deviceSession.Send(ChannelEvent.ScreenSharingRequest, message, SendOptions.None);
            }
            else
            {
                var message = new OptionFlags
                {
                    IsActive = false,
                };

                this._deviceSession.Send(ChannelEvent.MultiSessionUpdate, message, SendOptions.None);
            }

            // Frees the buffers on the UI thread and waits until that has finished before
            // returning.
            AppBootstrapper.MainWindow.Dispatcher.Invoke(() => this.DisposeScreenSharing());
        }
    }

    /// <summary>
    /// Requests the stream again after a reconnect only if viewing was wanted.
    /// </summary>
    private void Connection_Connected()
    {
        if (this._isScreenSharing)
        {
            this.SendStartScreenDataMessage();
        }
    }

    /// <summary>
    /// Always takes the stop path, which does nothing unless a start had been requested.
    /// </summary>
    private void Connection_Disconnected()
    {
        this.SendStopScreenDataMessage();
    }

    /// <summary>
    /// Recreates the bitmap when it is missing or its size or format no longer matches; returns
    /// false and marks sharing inactive when the reported size is 0x0.
    /// </summary>
    private bool UpdateImage()
    {
        // The expected format is Bgr555 for two bytes per pixel and Bgra32 for everything else.
        if (this.FrameBitmap == null || this.FrameBitmap.Width != this.DisplayWidth || this.FrameBitmap.Height != this.DisplayHeight || this.FrameBitmap.Format != (this.GetBytesPerPixel() == 2U ? PixelFormats.Bgr555 : PixelFormats.Bgra32))
        {
            // Only a size with both dimensions zero is rejected here.
            if (this.DisplayWidth == 0 && this.DisplayHeight == 0)
            {
                Log.Logger.Error("Device is reporting display size of 0");
                this._isScreenSharingActive = false;
                return false;
            }

            // Layout type 1 carries three bytes per pixel, which are widened to four-byte Bgra32.
            if (this.GetPixelLayoutType() == 1)
            {
                this.FrameBitmap = new WriteableBitmap(this.DisplayWidth, this.DisplayHeight, 96, 96, PixelFormats.Bgra32, null);
            }
            else if (this.GetBytesPerPixel() == 2U)
            {
                this.FrameBitmap = new WriteableBitmap(this.DisplayWidth, this.DisplayHeight, 96, 96, PixelFormats.Bgr555, null);
            }
            else
            {
                this.FrameBitmap = new WriteableBitmap(this.DisplayWidth, this.DisplayHeight, 96, 96, PixelFormats.Bgra32, null);
            }
        }

        return true;
    }

    /// <summary>
    /// Copies a packed w-by-h tile from sourcepix into the back buffer at (x, y) along one of three
    /// pixel paths; the caller must hold the bitmap lock and must already have checked that the
    /// tile fits.
    /// </summary>
    private unsafe void WriteImageToCachedBitmap(IntPtr sourcepix, int x, int y, int w, int h)
    {
        var targetpix = (long)sourcepix;
        var targetbackbuffer = this.FrameBitmap!.BackBuffer;
        var bytesPerPixel = (int)this.GetBytesPerPixel();
        // Layout 0 with two bytes per pixel copies each 16-bit pixel unchanged into the Bgr555
        // bitmap.
        if (this.GetPixelLayoutType() == 0)
        {
            if (this.GetBytesPerPixel() == 2)
            {
                // Pads each bitmap row to a multiple of four bytes; e.g. width 1023 gives 2046
                // bytes and padding (4 - 2) % 4 = 2, so rows start 2048 bytes apart.
                var bitmapRowPaddingBytes = (4 - ((bytesPerPixel * this.DisplayWidth) % 4)) % 4;
                for (var xi = x; xi < x + w; xi++)
                {
                    for (var yi = y; yi < y + h; yi++)
                    {
                        var position = (long)this.FrameBitmap.BackBuffer + (xi * bytesPerPixel) + ((bytesPerPixel * this.DisplayWidth) + bitmapRowPaddingBytes) * yi;
                        // Source rows are packed at 2*w bytes with no padding and are measured
                        // from the tile's own origin.
                        targetpix = (long)sourcepix + (2 * (xi - x)) + ((yi - y) * 2 * w);
                        var pixelsPtr = (short*)position;
                        pixelsPtr[0] = *(short*)targetpix;
                    }
                }

                return;
            }
        }

        // Layout 1 copies three source bytes into the first three bytes of each four-byte target
        // pixel and sets the fourth byte to 0xFF.
        if (this.GetPixelLayoutType() == 1 && this.GetBytesPerPixel() == 3)
        {
            for (var xi = x; xi < x + w; xi++)
            {
                for (var yi = y; yi < y + h; yi++)
                {
                    // Target rows are 4*DisplayWidth bytes apart, so four-byte pixels need no
                    // padding step.
                    var position = (long)this.FrameBitmap.BackBuffer + (xi * 4) + (4 * this.DisplayWidth * yi);
                    targetpix = (long)sourcepix + (3 * (xi - x)) + ((yi - y) * 3 * w);

                    // BGRX format
                    var pixelsPtr = (byte*)position;
                    pixelsPtr[0] = *(byte*)targetpix;
                    pixelsPtr[1] = ((byte*)targetpix)[1];
                    pixelsPtr[2] = ((byte*)targetpix)[2];
                    pixelsPtr[3] = 0xFF;
                }
            }

            return;
        }

        // Every other combination reads one source byte per pixel at stride w and expands it to
        // four bytes.
        for (var xi = x; xi < x + w; xi++)
        {
            for (var yi = y; yi < y + h; yi++)
            {
                var position = (long)this.FrameBitmap.BackBuffer + (xi * 4) + (4 * this.DisplayWidth * yi);
                targetpix = (long)sourcepix + (xi - x) + ((yi - y) * w);

                // BGRX format
                var pixelsPtr = (byte*)position;
                // Channel 0 takes the low three bits and channel 1 takes bits 3 to 5, each shifted
                // to the top plus 31, and channel 2 copies the whole byte; e.g. source 0x2D gives
                // 191, 191 and 45.
                pixelsPtr[0] = (byte)(((*(byte*)targetpix & 7) << 5) + 31);
                pixelsPtr[1] = (byte)(((*(byte*)targetpix & 0x38) << 2) + 31);
                pixelsPtr[2] = *(byte*)targetpix;
                pixelsPtr[3] = 0xFF;
            }
        }
    }

    /// <summary>
    /// Wraps a single rectangle message in a one-element batch, so both message kinds go through
    /// the batch path.
    /// </summary>
    private void ScreenUpdate_ScreenUpdate(ScreenRectUpdate sum)
    {
        var tiles = new List<RectRecord>();
        var tile = new RectRecord
        {
            X = sum.X,
            Y = sum.Y,
            Width = sum.Width,
            Height = sum.Height,
            Data = sum.Data,
        };
        tiles.Add(tile);
        var screenUpdate = new RectBatch
        {
            Rects = tiles,
        };
        this.ScreenUpdate_ScreenUpdate(screenUpdate);
    }

    /// <summary>
    /// Skips the batch unless the buffers are allocated and the bitmap matches the current
    /// geometry. Each tile is then decompressed into the data buffer, copied into the locked back
    /// buffer and marked dirty so the image refreshes.
    /// </summary>
    private void ScreenUpdate_ScreenUpdate(RectBatch su)
    {
        if (!this._isScreenSharingActive)
        {
            return;
        }

        var tiles = su.Rects;

        if (!this.UpdateImage())
        {
            return;
        }

        // Lock must be held while writing BackBuffer and calling AddDirtyRect; placing Unlock
        // after the catch keeps it balanced even when a tile throws.
        this.FrameBitmap!.Lock();
        // A single try wraps the whole loop, so an exception ends the batch and leaves any later
        // tiles unpainted.
        try
        {
            foreach (var tile in tiles)
            {
                // Tiles that reach past the bitmap edge are skipped instead of written beyond the
                // back buffer.
                if (this.FrameBitmap.Width < tile.X + tile.Width || this.FrameBitmap.Height < tile.Y + tile.Height)
                {
                    if (this._firstFrame)
                    {
                        Log.Logger.Error($"Bitmap too small to fit update rect: BitmapWidth: {this.FrameBitmap.Width}, BitmapHeight: {this.FrameBitmap.Height}, RectX: {tile.X}, RectY: {tile.Y}, RectWidth: {tile.Width}, RectHeight: {tile.Height}");
                        this._firstFrame = false;
                    }

                    continue;
                }

                // Convert bitmap update into displayable format
                if (!this.ConvertBitmapToDDBdndrop(tile))
                {
                    Log.Logger.Warning("Failed to convert bitmap update to DDB");
                }
                else
                {
                    this.WriteImageToCachedBitmap(this._screenUpdateDataPinnedPtr, tile.X, tile.Y, tile.Width, tile.Height);

                    // Inform bitmap of area that was modified (so it knows to update visual)
                    this.FrameBitmap!.AddDirtyRect(new Int32Rect(tile.X, tile.Y, tile.Width, tile.Height));
                    // Stats count only painted tiles; raw bytes use the uncompressed
                    // width*height*bytes per pixel.
                    this._statsPixelCount += tile.Width * tile.Height;
                    this._statsPDUSize += tile.Data.Length;
                    this._statsPixelCountRaw += (int)(tile.Width * tile.Height * this.GetBytesPerPixel());
                    this._statsUpdateCount++;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "Screen tile update failed");
        }

        this.FrameBitmap.Unlock();
        // Counts one frame per batch, even when every tile was skipped or failed.
        this._statsFrameCount++;
    }

    /// <summary>
    /// Validates a tile and leaves its decompressed pixels at the start of the data buffer; returns
    /// false for missing data, inactive sharing, negative geometry or any size larger than the
    /// full-screen buffer.
    /// </summary>
    private bool ConvertBitmapToDDBdndrop(RectRecord update)
    {
        if (update.Data == null)
        {
            return false;
        }

        if (!this._isScreenSharingActive)
        {
            return false;
        }

        if (update.X < 0 || update.Y < 0 || update.Width < 0 || update.Height < 0)
        {
            return false;
        }

        // Both buffers hold exactly one full screen, e.g. 1920*1080*2 = 4,147,200 bytes in the
        // default mode, so no tile or payload may exceed that size.
        var bufferSize = (long)this.DisplayWidth * this.DisplayHeight * this.GetBytesPerPixel();
        var dataSize = (uint)(update.Width * update.Height * this.GetBytesPerPixel());
        if (dataSize > bufferSize)
        {
            return false;
        }

        // Layout 0 payloads are expanded by ZLibCompression.Decompress in managed memory and then
        // copied across; other layouts are staged in the temp buffer and expanded natively into
        // the data buffer.
        if (this.GetPixelLayoutType() == 0)
        {
            var updateData = ZLibCompression.Decompress(update.Data, 0);
            if (updateData.Length > bufferSize)
            {
                return false;
            }

            Marshal.Copy(updateData, 0, this._screenUpdateDataPinnedPtr, updateData.Length);
        }
        else
        {
            if (update.Data.Length > bufferSize)
            {
                return false;
            }

            Marshal.Copy(update.Data, 0, this._screenUpdateTempPinnedPtr, update.Data.Length);
            // The native call reads from the staged unmanaged copy, not from the managed array.
            ShellNative.DecompressBitmap(this._screenUpdateTempPinnedPtr, (uint)update.Data.Length, this._screenUpdateDataPinnedPtr, ref dataSize, update.Width, update.Height);
        }

        return true;
    }

    /// <summary>
    /// Handles a desktop switch. While active, it resizes the views, then either frees the buffers
    /// when size, depth or mode differ or only updates the display mode. When inactive afterwards,
    /// it adopts the message's geometry, allocates both buffers and raises Initialized.
    /// </summary>
    private void ProcessServerDesktopSwitch(DisplayChangeInfo sds)
    {
        var displayMode = new DisplayMode(sds.SelectedDisplay, sds.MonitorIndex, sds.SubDisplayIndex);
        if (this._isScreenSharingActive)
        {
            // Runs synchronously on the UI thread before the comparison, so the views are sized
            // with the values held before this message is applied.
            AppBootstrapper.MainWindow.Dispatcher.Invoke(new Action(this.SwitchInProgress));
            this.CheckForResolutionChange(sds.Width, sds.Height);
            if (this.DisplayWidth != sds.Width || this.DisplayHeight != sds.Height || this.DisplayDepthBytes != sds.DepthBytes || this._screenSharingMode != sds.ScreenSharingMode)
            {
                this.DisposeScreenSharing();
            }
            else
            {
                this.UpdateDisplayMode(displayMode);
            }

            // After 11 same-geometry switches, the 12th call to SwitchInProgress sees a count
            // above 10; after a free, the reallocation below resets the count to 0.
            this._updateEventsCount++;
        }

        // Reached on the first message or right after the free above, so a geometry change always
        // means free, then reallocate.
        if (!this._isScreenSharingActive)
        {
            this.DisplayWidth = sds.Width;
            this.DisplayHeight = sds.Height;
            this.DisplayDepthBytes = sds.DepthBytes;
            this._screenSharingMode = sds.ScreenSharingMode;
            this.UpdateDisplayMode(displayMode);
            // Each buffer is DisplayWidth*DisplayHeight*bytes per pixel, computed from the mode
            // just stored.
            this._screenUpdateTempPinnedPtr = Marshal.AllocHGlobal((int)(this.DisplayWidth * this.DisplayHeight * this.GetBytesPerPixel()));
            this._screenUpdateDataPinnedPtr = Marshal.AllocHGlobal((int)(this.DisplayWidth * this.DisplayHeight * this.GetBytesPerPixel()));
            this._isScreenSharingActive = true;
            this.Initialized!.Invoke();
            this._updateEventsCount = 0;
        }
    }

    /// <summary>
    /// Records compare by value, so an identical mode is skipped. Otherwise the UI thread gives the
    /// device info the display and sub-display indices plus one, between setting RDSessionToggle
    /// true and false.
    /// </summary>
    private void UpdateDisplayMode(DisplayMode displayMode)
    {
        if (this._currentDisplayMode != null && this._currentDisplayMode == displayMode)
        {
            return;
        }

        AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
        {
            ((FeatureWindow)this._deviceSession.RemoteFeatures.GetRemoteDesktopControl()).GetDesktopView().RDSessionToggle = true;
            this._deviceSession.DeviceInfo.SetDisplays(displayMode.SelectedDisplay + 1, displayMode.MonitorIndex, displayMode.SubDisplayIndex + 1);
            ((FeatureWindow)this._deviceSession.RemoteFeatures.GetRemoteDesktopControl()).GetDesktopView().RDSessionToggle = false;
        });
        this._currentDisplayMode = displayMode;
    }

    /// <summary>
    /// Matches on a case-insensitive substring of the session name.
    /// </summary>
    private static bool IsRDPSession(Tools.DeviceInfo.SessionInfo session)
    {
        return session.SessionName.Contains("Microsoft-RDP", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Handles a resize by freeing any active buffers and reallocating them for the new width and
    /// height. Depth and mode stay as they are, so the buffers keep the current bytes per pixel,
    /// and the events counter is not reset.
    /// </summary>
    private void ProcessServerResize(ResolutionChangedInfo cr)
    {
        if (this._isScreenSharingActive)
        {
            this.DisposeScreenSharing();
        }

        if (!this._isScreenSharingActive)
        {
            this.CheckForResolutionChange(cr.Width, cr.Height);

            this.DisplayWidth = cr.Width;
            this.DisplayHeight = cr.Height;
            var displayMode = new DisplayMode(cr.SelectedDisplay, cr.MonitorIndex, cr.SubDisplayIndex);

            this.UpdateDisplayMode(displayMode);

            this._screenUpdateTempPinnedPtr = Marshal.AllocHGlobal((int)(uint)(this.DisplayWidth * this.DisplayHeight * this.GetBytesPerPixel()));
            this._screenUpdateDataPinnedPtr = Marshal.AllocHGlobal((int)(this.DisplayWidth * this.DisplayHeight * this.GetBytesPerPixel()));
            this._isScreenSharingActive = true;
            this.Initialized!.Invoke();
        }
    }

    /// <summary>
    /// Only the first call after an allocation frees the buffers and zeroes the pointers; clearing
    /// the display mode forces the next UpdateDisplayMode to push again.
    /// </summary>
    private void DisposeScreenSharing()
    {
        if (this._isScreenSharingActive)
        {
            this._isScreenSharingActive = false;
            Marshal.FreeHGlobal(this._screenUpdateTempPinnedPtr);
            this._screenUpdateTempPinnedPtr = IntPtr.Zero;
            Marshal.FreeHGlobal(this._screenUpdateDataPinnedPtr);
            this._screenUpdateDataPinnedPtr = IntPtr.Zero;
            this._currentDisplayMode = null;
        }
    }

    /// <summary>
    /// Only logs the change; the caller applies the new size.
    /// </summary>
    private void CheckForResolutionChange(int newDisplayWidth, int newDisplayHeight)
    {
        if (this.DisplayWidth == newDisplayWidth && this.DisplayHeight == newDisplayHeight)
        {
            return;
        }

        Log.Logger.Information($"Resolution changed from {this.DisplayWidth}x{this.DisplayHeight} to {newDisplayWidth}x{newDisplayHeight}");
    }

    /// <summary>
    /// Shows the RDP loading warning when more than ten switches have been counted and the current
    /// session is an RDP session; _currentSession must be non-null once the count exceeds ten. It
    /// then resizes the desktop view and any splash window.
    /// </summary>
    private void SwitchInProgress()
    {
        if (this._updateEventsCount > 10 && IsRDPSession(this._currentSession!))
        {
            AppBootstrapper.MainWindow.GetNotificationArea().ShowMessage(LocalizationResources_DeviceConnection.RemoteDesktop_WarningLoadingRDPSession);
        }

        // Returns early when no remote desktop control exists; the warning check above has already
        // run.
        if (this._deviceSession.RemoteFeatures.GetRemoteDesktopControl() == null)
        {
            return;
        }

        ((FeatureWindow)this._deviceSession.RemoteFeatures.GetRemoteDesktopControl()).GetDesktopView().SetDisplaySize(this.DisplayWidth, this.DisplayHeight);
        var splashWindow = ((FeatureWindow)this._deviceSession.RemoteFeatures.GetRemoteDesktopControl()).GetSplashWindow();
        if (splashWindow != null)
        {
            splashWindow.ContentPanel.Desktop.SetDisplaySize(this.DisplayWidth, this.DisplayHeight);
        }
    }

    /// <summary>
    /// Success is processed on the UI thread; Unauthorized and any other status are only logged.
    /// </summary>
    private void ProcessSessionListResponse(ProfileHolder response)
    {
        var status = response.Status;
        if (status == ConnectionStatus.Success)
        {
            AppBootstrapper.MainWindow.Dispatcher.Invoke(() => this.ProcessMultiSessionUpdates(response));
            return;
        }

        if (status == ConnectionStatus.Unauthorized)
        {
            Log.Logger.Error(StringDecoder.GetString(1375959802));
            return;
        }

        Log.Logger.Error($"{StringDecoder.GetString(1375959734)}{StringDecoder.GetString(1375939613)}{response.Status}");
    }

    /// <summary>
    /// Rebuilds the device's desktop session list from the message. Existing entries are reused by
    /// SessionID, keeping the same objects while their name and user are refreshed. The active
    /// session is then selected in the view and stored as current.
    /// </summary>
    private void ProcessMultiSessionUpdates(ProfileHolder md)
    {
        // Snapshot taken before clearing the list; ToDictionary throws if the current list holds a
        // duplicate SessionID.
        var remoteSessions = this._deviceSession.DeviceInfo.DesktopSessionsList.ToDictionary(rs => rs.SessionID);

        // With several active sessions the last one wins; if none is active the id stays 0, and
        // only a session with id 0 would be selected.
        var activeSession = 0;
        this._deviceSession.DeviceInfo.ClearDesktopSessions();
        foreach (var s in md.Sessions)
        {
            // Update existing sessions and/or add new ones
            if (remoteSessions.TryGetValue(s.SessionID, out var rs))
            {
                rs.SessionName = s.SessionName;
                rs.Username = s.Username;
                this._deviceSession.DeviceInfo.AddDesktopSession(rs);
            }
            else
            {
                var d = new Tools.DeviceInfo.SessionInfo(s);
                this._deviceSession.DeviceInfo.AddDesktopSession(d);
            }

            // Is session active (may be multiple)
            if (s.Active)
            {
                activeSession = s.SessionID;
            }
        }

        var dl = this._deviceSession.DeviceInfo.DesktopSessionsList;
        for (var i = 0; i < dl.Count; i++)
        {
            // The selection change is made between setting RDSessionToggle true and false, as in
            // UpdateDisplayMode.
            if (dl[i].SessionID == activeSession)
            {
                ((FeatureWindow)this._deviceSession.RemoteFeatures.GetRemoteDesktopControl()).GetDesktopView().RDSessionToggle = true;
                ((FeatureWindow)this._deviceSession.RemoteFeatures.GetRemoteDesktopControl()).GetDesktopView().SessionSelect.SelectedIndex = i;
                ((FeatureWindow)this._deviceSession.RemoteFeatures.GetRemoteDesktopControl()).GetDesktopView().RDSessionToggle = false;
                this._currentSession = dl[i];
                break;
            }
        }
    }

    /// <summary>
    /// Installs the keyboard hook for this display, releasing it from any previous owner.
    /// </summary>
    public void Activate(nint mhandle, uint mode)
    {
        // Does nothing if this instance already owns the hook; otherwise it releases the previous
        // owner's hook before setting the hook for this window handle and mode.
        if (ReferenceEquals(_activeHookOwner, this))
        {
            return;
        }

        if (_activeHookOwner is not null)
        {
            ReleaseActive();
        }

        _activeHookOwner = this;
        SetHook(mhandle, mode);
    }

    /// <summary>
    /// Removes the keyboard hook from its current owner.
    /// </summary>
    public static void ReleaseActive()
    {
        // Clears the shared owner and unsets the hook only when an owner exists, so repeated calls
        // do nothing.
        if (_activeHookOwner is not null)
        {
            _activeHookOwner = null;
            UnsetHook();
        }
    }

    /// <summary>
    /// Value-equality record that UpdateDisplayMode uses to skip repeated identical modes.
    /// </summary>
    private sealed record DisplayMode(int SelectedDisplay, int MonitorIndex, int SubDisplayIndex);
}
