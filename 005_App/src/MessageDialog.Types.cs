/// <summary>
/// Which buttons the message window shows.
/// </summary>
public enum ButtonLayout
{
    OK,
    OKCancel,
    YesNoCancel,
}

/// <summary>
/// The button that closed the message window; None when it was closed another way.
/// </summary>
public enum DialogChoice
{
    None,
    Primary,
    Secondary,
    Tertiary,
}

/// <summary>
/// The icon the message window shows.
/// </summary>
public enum DialogIcon
{
    None,
    Information,
    Question,
    Warning,
    Error,
}

public enum UpdateChoice
{
    Update,
    ContinueWithoutUpdating,
    Cancel,
}
