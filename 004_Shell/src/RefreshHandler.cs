/// <summary>Raised when the session's file transfers change.</summary>
internal delegate void RefreshHandler();
