/// <summary>Raised when the session's connection starts or stops.</summary>
internal delegate void ShutdownHandler();
