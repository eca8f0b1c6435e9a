// Requests the handlers take: the XML settings request is the StringListMessage (names = setting
// values, labels = setting types, value = file name) and ipconfig takes the EmptyMessage.
global using ProductKey = StringListMessage;
global using CommandRequest = EmptyMessage;

/// <summary>
/// Base of the handlers the gRPC service calls with one request type each (PingHandler2,
/// RepeatedFieldValidator, ProcessRunner).
/// </summary>
public abstract class HandlerBase<T>
{
}

/// <summary>
/// Base of the handlers that take plain arguments (ServiceStarter).
/// </summary>
public abstract class CommandBase
{
}

/// <summary>
/// What a handler answers; the service turns it into ReplyMessage.Status.
/// </summary>
public abstract class CommandResult
{
    public abstract ReplyMessage.Types.Status Status { get; }
}

public sealed class SuccessResult : CommandResult
{
    public override ReplyMessage.Types.Status Status => ReplyMessage.Types.Status.Success;
}

public sealed class ErrorResult : CommandResult
{
    public override ReplyMessage.Types.Status Status => ReplyMessage.Types.Status.Error;
}
