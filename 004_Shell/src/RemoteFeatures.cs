using System.Windows.Input;

/// <summary>
/// A session's remote features: its screen display (RemoteDisplay, made on Initialize) and the
/// feature window the screen is shown in (added by the connection view). It holds no annotation
/// scene: those members read null, false or empty and ignore what they are given.
/// </summary>
internal sealed class RemoteFeatures : IEditorHost
{
    private readonly RemoteDeviceSession session;
    private RemoteDisplay? display;
    private object? feature;
    private object? context;

    public RemoteFeatures(RemoteDeviceSession session)
    {
        this.session = session;
    }

    public void Initialize() => display ??= new RemoteDisplay(session);

    public void AddFeature(object feature) => this.feature = feature;

    public object GetFeature() => feature!;

    public object GetDisplay() => display!;

    public object GetRemoteDesktopControl() => feature!;

    public object GetContext() => context!;

    public void SetContext(object context) => this.context = context;

    public object GetView() => feature!;

    public object GetContent() => null!;

    public void LoadContent(byte[] content) { }

    public void Refresh() { }

    public void Open(RemoteDeviceSession session) { }

    public void OpenWith(RemoteDeviceSession session, ConnectionManager manager) { }

    public void Save(RemoteDeviceSession session) { }

    public object GetSelection() => null!;

    public void SetDocument(object document, bool value) { }

    public void SelectItem(int index, bool value) { }

    public void SelectTool(int tool) { }

    public void Clear() { }

    public void Undo() { }

    public void Annotate(AnnotationTarget target, int x, int y) { }

    public ICommand ToggleARAppSceneModeCommand => null!;

    public bool SupportsARAppFreezedMode => false;

    public bool IsARAppFreezedModeEnabled => false;

    public bool TextToolSelected { get => false; set { } }

    public bool ArrowToolSelected { get => false; set { } }

    public bool FreehandToolSelected { get => false; set { } }

    public string ARAppSceneButtonText => string.Empty;

    public void Apply(ApplyResult result) { }
}
