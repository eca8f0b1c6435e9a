/// <summary>
/// Holds four handler slots that callers set and read directly; any of them may be null.
/// </summary>
internal sealed class SessionState3 : DeviceUiFeatures
{
    private ValueChangedHandler _primary;
    private ChatParticipantHandler _secondary;
    private SurfaceStateHandler _config;
    private SizeChangedHandler _options;

    public ValueChangedHandler Primary
    {
        get { return _primary; }
        set { _primary = value; }
    }

    public ChatParticipantHandler Secondary
    {
        get { return _secondary; }
        set { _secondary = value; }
    }

    public SurfaceStateHandler Config
    {
        get { return _config; }
        set { _config = value; }
    }

    public SizeChangedHandler Options
    {
        get { return _options; }
        set { _options = value; }
    }
}
