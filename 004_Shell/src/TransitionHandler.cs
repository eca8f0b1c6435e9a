/// <summary>
/// Begin, complete and cancel each replace the owner's state with a new StateTransition; complete
/// first sends a port configuration update.
/// </summary>
internal sealed class TransitionHandler : HandlerBase {
    public TransitionHandler(SerialPortConnection owner) : base(owner) { }

    public override void OnBegin() => Owner.CurrentState = new StateTransition(Owner);

    public override void OnComplete() {
        Owner.SendPortConfigUpdate();
        Owner.CurrentState = new StateTransition(Owner);
    }

    public override void OnCancel() => Owner.CurrentState = new StateTransition(Owner);
}
