/*
 * Implements IEditorHost with no behaviour. Every getter returns null, false, default or an empty
 * string, and every setter and method ignores its arguments and returns at once, so the object can
 * fill an editor-host slot without doing anything.
 */
using System;
using System.Windows.Input;

sealed partial class AppSceneViewModelStub : IEditorHost
{
    public Object? GetView() => null;
    public Object? GetContent() => null;
    public Object? GetSelection() => null;
    public Object? GetContext() => null;
    public void SetContext(Object? context) { }

    public Boolean SupportsARAppFreezedMode => false;
    public Boolean IsARAppFreezedModeEnabled => false;
    public ICommand? ToggleARAppSceneModeCommand => default;

    /// <summary>
    /// Returns an empty string rather than null, so text bound to this property shows nothing.
    /// </summary>
    public String? ARAppSceneButtonText => String.Empty;

    /// <summary>
    /// The three tool flags always read false. Assignments are discarded, so the next read is still
    /// false.
    /// </summary>
    public Boolean TextToolSelected { get => false; set { } }
    public Boolean ArrowToolSelected { get => false; set { } }
    public Boolean FreehandToolSelected { get => false; set { } }

#pragma warning disable IDE0060 // Remove unused parameter
    public void SetDocument(Object? obj, Boolean selectingAnnotation) { }
    public void SelectItem(Int32 toggle, Boolean flag) { }
    public void SelectTool(Int32 request) { }
    public void Annotate(AnnotationTarget commandtype, Int32 p1, Int32 p2) { }
    public void Clear() { }
    public void Apply(ApplyResult result) { }
    public void DrawFreehandShape() { }
    public void Undo() { }
    public void Initialize() { }
    public void LoadContent(Byte[] json) { }
    public void Refresh() { }
    public void Open(RemoteDeviceSession session) { }
    public void OpenWith(RemoteDeviceSession session, ConnectionManager manager) { }
    public void Save(RemoteDeviceSession session) { }
#pragma warning restore IDE0060 // Remove unused parameter
}
