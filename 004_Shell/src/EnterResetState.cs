/// <summary>
/// Closing while a virtual port setup that was already cancelled still runs: its end only releases
/// what it set up.
/// </summary>
internal sealed class EnterResetState : HandlerBase
{
    public EnterResetState(SerialPortConnection owner) : base(owner) { }

    public override void OnRetry()
    {
        Owner.DetachVirtualPort();
        Owner.CurrentState = new StateTransition(Owner);
    }

    public override void OnComplete() => Owner.CurrentState = new StateTransition(Owner);
}
