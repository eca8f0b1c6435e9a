/*
 * Contract for an editor surface: it exposes context, view and content, loads content from bytes,
 * and opens or saves through a RemoteDeviceSession. It offers text, arrow and freehand tools
 * through boolean properties or SelectTool by number. AR scene members expose a toggle command,
 * button text and freeze-mode flags. Being partial, its members can span several declarations.
 */
using System.Windows.Input;

internal partial interface IEditorHost
{
    void Initialize();
    object GetContext();
    void SetContext(object context);
    object GetView();
    object GetContent();
    void LoadContent(byte[] content);
    void Refresh();
    void Open(RemoteDeviceSession session);
    void OpenWith(RemoteDeviceSession session, ConnectionManager manager);
    void Save(RemoteDeviceSession session);
    object GetSelection();
    void SetDocument(object document, bool value);
    void SelectItem(int index, bool value);
    void SelectTool(int tool);
    void Clear();
    void Undo();
    void Annotate(AnnotationTarget target, int x, int y);
    ICommand ToggleARAppSceneModeCommand { get; }
    bool SupportsARAppFreezedMode { get; }
    bool IsARAppFreezedModeEnabled { get; }
    bool TextToolSelected { get; set; }
    bool ArrowToolSelected { get; set; }
    bool FreehandToolSelected { get; set; }
    string ARAppSceneButtonText { get; }
    void Apply(ApplyResult result);
}
