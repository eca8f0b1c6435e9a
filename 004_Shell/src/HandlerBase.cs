/// <summary>
/// Base handler whose hooks all do nothing, so a subclass overrides only the steps it reacts to,
/// with the shared SerialPortConnection reachable through Owner.
/// </summary>
internal class HandlerBase
{
    protected SerialPortConnection Owner;

    public HandlerBase(SerialPortConnection owner) => Owner = owner;

    public virtual void Connect()
    { }

    public virtual void OnBegin()
    { }

    public virtual void OnGenerateMacClick()
    { }

    public virtual void OnStep()
    { }

    public virtual void OnWriteMacClick()
    { }

    public virtual void OnCancel()
    { }

    public virtual void OnRetry()
    { }

    public virtual void OnComplete()
    { }

    /// <summary>The device accepted the port configuration request.</summary>
    public virtual void OnAccepted()
    { }
}
