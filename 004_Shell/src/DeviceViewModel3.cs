/*
 * Exposes a remote device session's device info and remote features as bindable properties for a
 * view. Most scalar properties read the session live, and the setters write straight back to it.
 * Change events from the session are re-raised as this object's own events. Device-info events
 * that affect displays or desktop sessions instead update two cached observable collections.
 * Dispose must be called to detach the two handlers that the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LocalizationResources;
using Tools;
using Tools.DeviceConnection.WebRtc;
using Tools.DeviceConnection.WebRtc.Core;
using static Tools.DeviceInfo;

internal sealed class DeviceViewModel3 : INotifyPropertyChanged, IDisposable
{
    private readonly RemoteDeviceSession mainWindow;

    // Cached collections so binding consumers see the same instance across accesses.
    private readonly ObservableCollection<string> displays;

    /// <summary>
    /// Mirrors DeviceInfo.DesktopSessionsList and is refilled only through SyncCollection, so bound
    /// views keep the same instance.
    /// </summary>
    private readonly ObservableCollection<Tools.DeviceInfo.SessionInfo> desktopSessions;

    public DeviceViewModel3(RemoteDeviceSession window)
    {
        this.mainWindow = window ?? throw new ArgumentNullException(nameof(window));

        // The list is filled before the handlers are attached, so the first change event always
        // finds it populated.
        this.displays = new ObservableCollection<string>();
        this.UpdateDisplaysCollection();

        this.desktopSessions = new ObservableCollection<Tools.DeviceInfo.SessionInfo>(window.DeviceInfo.DesktopSessionsList);

        // Both subscriptions hold this instance alive from the session until Dispose removes them.
        this.mainWindow.PropertyChanged += this.OnMainWindowPropertyChanged;
        this.mainWindow.DeviceInfo.PropertyChanged += this.OnDeviceInfoPropertyChanged;
    }

    private void OnMainWindowPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Forward all session changes as own changes
        this.RaisePropertyChanged(e.PropertyName);
    }

    private void OnDeviceInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // These cases raise no PropertyChanged of their own, because bound views are updated
            // by the collection's change notifications instead.
            case nameof(Tools.DeviceInfo.DisplayCount):
            case nameof(Tools.DeviceInfo.PrimaryDisplayIndex):
                this.UpdateDisplaysCollection();
                break;

            case nameof(Tools.DeviceInfo.DesktopSessionsList):
                SyncCollection(this.desktopSessions, this.mainWindow.DeviceInfo.DesktopSessionsList);
                break;

            default:
                this.RaisePropertyChanged(e.PropertyName);
                break;
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch. With DisplayCount 3 and PrimaryDisplayIndex 1,
    /// primaryOneBased is 2, and the list becomes the extended view, Monitor 1, MonitorPrimary 2
    /// and Monitor 3. When DisplayCount is 0 or 1, the list holds only the extended-view entry.
    /// </summary>
    private void UpdateDisplaysCollection()
    {
        this.displays.Clear();
        this.displays.Add(LocalizationResources_Global.ExtendedView);

        int primaryOneBased = this.mainWindow.DeviceInfo.PrimaryDisplayIndex + 1;

        if (this.mainWindow.DeviceInfo.DisplayCount > 1)
        {
            for (var i = 1; i <= this.mainWindow.DeviceInfo.DisplayCount; i++)
            {
                var caption = i == primaryOneBased ? string.Format(LocalizationResources_Global.MonitorPrimary, i) : string.Format(LocalizationResources_Global.Monitor, i);
                this.displays.Add(caption);
            }
        }
    }

    /// <summary>
    /// Skips the update when the contents already match, which avoids a Clear and Add cycle and the
    /// reset notifications it would send to bound views. Otherwise the target is refilled in source
    /// order.
    /// </summary>
    private static void SyncCollection<T>(ObservableCollection<T> target, IReadOnlyList<T> source)
    {
        if (CollectionsEqual(target, source))
        {
            return;
        }

        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }

    /// <summary>
    /// The comparison is order-sensitive and uses the default equality comparer of T, so the same
    /// items in a different order count as a change.
    /// </summary>
    private static bool CollectionsEqual<T>(ObservableCollection<T> a, IReadOnlyList<T> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        for (var i = 0; i < a.Count; i++)
        {
            if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
            {
                return false;
            }
        }

        return true;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The properties below read the session every time and keep no copy, so their values are only
    /// as current as the last change event that was raised.
    /// </summary>
    public bool IsARAppFreezedModeEnabled => this.mainWindow.RemoteFeatures.IsARAppFreezedModeEnabled;
    public bool IsMobileRuntime => this.mainWindow.DeviceInfo.IsMobileRuntime;
    public bool IsCADEnable => this.mainWindow.DeviceInfo.IsCADEnable;

    /// <summary>
    /// AudioToggleText, RemoteAudioCallStatus and RemoteAudioCallEnabled fall back to null or false
    /// when RemoteAudioCall is not a RemoteAudioCall instance, and that includes null.
    /// </summary>
    public string AudioToggleText =>
        this.mainWindow.RemoteFeatures.RemoteAudioCall is RemoteAudioCall call
            ? call.AudioToggleText
            : null;

    public IceConnectionStatus? RemoteAudioCallStatus =>
        this.mainWindow.RemoteFeatures.RemoteAudioCall is RemoteAudioCall call
            ? (IceConnectionStatus?)call.Status
            : null;

    public bool RemoteAudioCallEnabled =>
        this.mainWindow.RemoteFeatures.RemoteAudioCall is RemoteAudioCall call && call.IsEnabled;

    public bool SupportsChat => this.mainWindow.DeviceInfo.SupportsChat;

    public bool IsRemoteAccessChat => this.mainWindow.DeviceInfo.IsRemoteAccessChat;
    public bool SupportsMultiMonitor => this.mainWindow.DeviceInfo.SupportsMultiMonitor;
    public bool SupportsAugmentedReality => this.mainWindow.DeviceInfo.SupportsAugmentedReality;

    public bool SupportsARAppFreezedMode => this.mainWindow.RemoteFeatures.SupportsARAppFreezedMode;
    public string ARAppSceneButtonText => this.mainWindow.RemoteFeatures.ARAppSceneButtonText;
    public System.Windows.Input.ICommand ToggleARAppSceneModeCommand => this.mainWindow.RemoteFeatures.ToggleARAppSceneModeCommand;

    /// <summary>
    /// Each tool setter writes through to RemoteFeatures and raises its change event only when the
    /// value actually differs. This stops a binding from looping on equal values.
    /// </summary>
    public bool TextToolSelected
    {
        get => this.mainWindow.RemoteFeatures.TextToolSelected;
        set
        {
            if (this.mainWindow.RemoteFeatures.TextToolSelected != value)
            {
                this.mainWindow.RemoteFeatures.TextToolSelected = value;
                this.RaisePropertyChanged(nameof(this.TextToolSelected));
            }
        }
    }

    public bool ArrowToolSelected
    {
        get => this.mainWindow.RemoteFeatures.ArrowToolSelected;
        set
        {
            if (this.mainWindow.RemoteFeatures.ArrowToolSelected != value)
            {
                this.mainWindow.RemoteFeatures.ArrowToolSelected = value;
                this.RaisePropertyChanged(nameof(this.ArrowToolSelected));
            }
        }
    }

    public bool FreehandToolSelected
    {
        get => this.mainWindow.RemoteFeatures.FreehandToolSelected;
        set
        {
            if (this.mainWindow.RemoteFeatures.FreehandToolSelected != value)
            {
                this.mainWindow.RemoteFeatures.FreehandToolSelected = value;
                this.RaisePropertyChanged(nameof(this.FreehandToolSelected));
            }
        }
    }

    /// <summary>
    /// This property works the same way, but it writes to DeviceInfo.SelectedDisplay.
    /// </summary>
    public int SelectedDisplay
    {
        get => this.mainWindow.DeviceInfo.SelectedDisplay;
        set
        {
            if (this.mainWindow.DeviceInfo.SelectedDisplay != value)
            {
                this.mainWindow.DeviceInfo.SelectedDisplay = value;
                this.RaisePropertyChanged(nameof(this.SelectedDisplay));
            }
        }
    }

    /// <summary>
    /// Builds a new list on every access, labelling each entry by its display kind and its
    /// zero-based position in DisplaysList. An unrecognised kind throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public IReadOnlyList<string> DisplaysList =>
        new ReadOnlyList<string>(this.mainWindow.DeviceInfo.DisplaysList.Select((display, index) =>
        {
            return display.Type switch
            {
                DisplayKind.Extended => LocalizationResources_Global.ExtendedView,
                DisplayKind.Primary => string.Format(LocalizationResources_Global.MonitorPrimary, index),
                DisplayKind.Normal => string.Format(LocalizationResources_Global.Monitor, index),
                _ => throw new ArgumentOutOfRangeException(),
            };
        }).ToList());

    public ObservableCollection<string> Displays => this.displays;

    // Cached collection so bindings persist.
    public ObservableCollection<Tools.DeviceInfo.SessionInfo> DesktopSessions => this.desktopSessions;

    /// <summary>
    /// The null checks allow Dispose to run without throwing even if DeviceInfo is null by that
    /// time.
    /// </summary>
    public void Dispose()
    {
        if (this.mainWindow != null)
        {
            this.mainWindow.PropertyChanged -= this.OnMainWindowPropertyChanged;
        }

        if (this.mainWindow?.DeviceInfo != null)
        {
            this.mainWindow.DeviceInfo.PropertyChanged -= this.OnDeviceInfoPropertyChanged;
        }
    }
}
