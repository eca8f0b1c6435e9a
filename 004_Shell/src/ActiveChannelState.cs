/// <summary>
/// The port configuration request is sent: the device's answer, the local virtual port setup that
/// follows an acceptance, and a disconnect are handled here.
/// </summary>
internal sealed class ActiveChannelState : HandlerBase
{
    private bool setupPending;
    private bool portReady;

    public ActiveChannelState(SerialPortConnection owner) : base(owner) { }

    public override void OnAccepted()
    {
        setupPending = true;
        Owner.QueueVirtualPortSetup();
    }

    /// <summary>The device refused the request.</summary>
    public override void OnCancel() => Owner.CurrentState = new StateTransition(Owner);

    /// <summary>The virtual port is set up.</summary>
    public override void OnRetry()
    {
        setupPending = false;
        portReady = true;
    }

    /// <summary>The virtual port setup failed: the device releases its port again.</summary>
    public override void OnComplete()
    {
        Owner.SendPortConfigUpdate();
        Owner.CurrentState = new StateTransition(Owner);
    }

    public override void OnStep() => Stop();

    public override void OnBegin() => Stop();

    /// <summary>
    /// While the setup runs, its end is awaited (VpnStateBase); otherwise the local port is
    /// released and the device told, whose answer ends the session (TransitionHandler).
    /// </summary>
    private void Stop()
    {
        if (setupPending)
        {
            Owner.CurrentState = new VpnStateBase(Owner);
            return;
        }

        if (portReady)
        {
            Owner.DetachVirtualPort();
        }

        Owner.SendPortConfigUpdate();
        Owner.CurrentState = new TransitionHandler(Owner);
    }
}
