/// <summary>
/// Callback signatures for progress updates, completion, session-header notices, text messages and
/// value changes; each returns void.
/// </summary>
internal delegate void StateChangedHandler(object sender, ProgressInfo progress);

internal delegate void CompletionHandler();

internal delegate void NotificationHandler(ConnectionHeaderSerializer.SessionHeader header);

internal delegate void MessageHandler(string message);

internal delegate void ValueChangedHandler(Sender sender, object value);
