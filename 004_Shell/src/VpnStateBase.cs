/// <summary>
/// A state handler for a serial port connection: beginning moves the owner to EnterResetState,
/// while retry and completion both send a port config update and move it to StateTransition; retry
/// also detaches the virtual port first.
/// </summary>
internal sealed class VpnStateBase : HandlerBase
{
    public VpnStateBase(SerialPortConnection owner) : base(owner) { }

    public override void OnBegin()
    {
        Owner.CurrentState = new EnterResetState(Owner);
    }

    public override void OnRetry()
    {
        Owner.DetachVirtualPort();

        Owner.SendPortConfigUpdate();

        Owner.CurrentState = new StateTransition(Owner);
    }

    public override void OnComplete()
    {
        Owner.SendPortConfigUpdate();

        Owner.CurrentState =
          new StateTransition(Owner);
    }
}
